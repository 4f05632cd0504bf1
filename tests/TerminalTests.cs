/*
 * Tests Terminal against a device at Device.Port that echoes what it receives. xUnit builds a
 * fresh class instance per test, so each test has its own Terminal and recorded text. The handlers
 * keep the latest whole response and the accumulated sent text, and tests poll these until the
 * expected echo arrives.
 */
using System;
using System.IO;
using System.IO.Ports;
using Xunit;

namespace WelveVia.Tests
{
	/// <summary>
	/// Terminal on the echo device. Dispose disconnects, so a failed test still lets the
	/// receive thread end.
	/// </summary>
	public class TerminalTests : IDisposable
	{
		private Terminal _terminal = new Terminal();
		/// <summary>
		/// Volatile because the handlers write from Terminal's threads while the test thread polls.
		/// </summary>
		private volatile string _received = "";
		private volatile string _sent = "";

		public TerminalTests()
		{
			_terminal.RecvdTextEvent += (sender, e) => _received = e.TheText;
			_terminal.SentTextEvent += (sender, e) => _sent += e.TheText;
		}

		public void Dispose()
		{
			_terminal.DataLoggerDisconnect();
		}

		private void Connect(int charDelay, int lineDelay)
		{
			// Fixed at 9600 baud, 8 data bits, no parity, one stop bit and no handshake; only the
			// two delays vary per test.
			_terminal.InitSerialPort(Device.Port, new int[] { 9600, 8, charDelay, lineDelay },
				Parity.None, StopBits.One, Handshake.None);
			_terminal.DataLoggerConnect();
		}

		private void WaitForReceived(string text)
		{
			// Uses Contains because the response also holds the device's reply to the wake-up CR
			// sent on connect.
			Device.WaitFor(() => _received.Contains(text), () => _received);
		}

		private static string TempFile(string contents)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, contents);
			return path;
		}

		[Theory]
		[InlineData(0, "\n")]
		[InlineData(5, "\r\n")]
		public void SendLineEchoesLineWithTerminator(int charDelay, string terminator)
		{
			Connect(charDelay, 0);
			_terminal.SendLine("hello", terminator);
			WaitForReceived("hello" + terminator);
			// Both terminators give "hello\r\n" here, so the sent text records CR+LF, while the
			// echo carries the chosen terminator.
			Assert.Equal("hello\r\n", _sent);
		}

		[Fact]
		public void SendDataSendsAsIsAndDropsFlowControlAndNul()
		{
			Connect(0, 0);
			_terminal.SendData("a\u0011b\u0013c\0d", "\r");
			WaitForReceived("d");
			// The leading "\r" is the answer to the wake-up CR. DC1, DC3 and NUL are dropped, and
			// the "\r" terminator is not appended.
			Assert.Equal("\rabcd", _received);
		}

		[Fact]
		public void SendFileSkipsBlankLinesAndFirmwareReusesTerminator()
		{
			Connect(0, 100);
			// The blank line is skipped, giving "one\r\ntwo\r\n". FileSending is already true on
			// return, so the file is sent in the background.
			_terminal.SendFile(TempFile("one\n\ntwo\n"), "\r\n");
			Assert.True(_terminal.FileSending);
			Device.WaitFor(() => !_terminal.FileSending, () => _received);
			WaitForReceived("one\r\ntwo\r\n");

			_terminal.UpdateFirmware(TempFile("fw\n"));
			// The firmware line arrives with "\r\n" from the earlier SendFile, and the earlier
			// text is still in the response.
			WaitForReceived("two\r\nfw\r\n");
		}

		[Fact]
		public void ClearResponseDropsEarlierText()
		{
			Connect(0, 0);
			_terminal.SendLine("before", "\r");
			WaitForReceived("before");
			_terminal.ClearResponse();
			_terminal.SendLine("after", "\r");
			WaitForReceived("after");
			// Only "after\r" remains; even the wake-up reply was dropped by ClearResponse.
			Assert.Equal("after\r", _received);
		}

		[Fact]
		public void DisconnectClosesAndPortConnectsAgain()
		{
			Connect(0, 0);
			// Disconnect once the device has answered the wake-up CR: in the test host, Mono can lose
			// a thread that is aborted mid-read, and the mutex with it.
			WaitForReceived("\r");
			_terminal.DataLoggerDisconnect();
			Assert.False(_terminal.Connected);

			// Reconnects the same instance to show that disconnecting leaves it reusable.
			Connect(0, 0);
			Assert.True(_terminal.Connected);
			_terminal.SendLine("again", "\r");
			WaitForReceived("again\r");
		}

		[Fact]
		public void WriteCapturedTextOverwritesWithOneLineEach()
		{
			string path = TempFile("old text that is longer\n");
			_terminal.WriteCapturedText("A\r\nB", path);
			// The longer old content is gone, so the file is overwritten, and "\r\n" splits the
			// text into two lines.
			Assert.Equal(new string[] { "A", "B" }, File.ReadAllLines(path));
		}
	}
}
