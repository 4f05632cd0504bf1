using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

// Tests that connect share the one echo device and Terminal's static mutex and terminator.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelveVia.Tests
{
	/// <summary>
	/// The echo device that stubs/device.sh starts, and a wait with a deadline.
	/// </summary>
	static class Device
	{
		public static string Port
		{
			get
			{
				string port = Environment.GetEnvironmentVariable("DEVICE_PORT");
				if (string.IsNullOrEmpty(port))
					throw new InvalidOperationException("DEVICE_PORT is unset: run the tests under stubs/device.sh");
				return port;
			}
		}

		/// <summary>
		/// Waits up to 10 s for the condition, then fails with what was seen.
		/// </summary>
		public static void WaitFor(Func<bool> condition, Func<string> seen)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
				Thread.Sleep(20);
			Assert.True(condition(), "Timed out; seen: " + seen());
		}
	}
}
