using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WelveVia.Tests
{
	/// <summary>
	/// The main window as the program starts it, driven by its controls' names under Xvfb on the
	/// echo device. Dispose closes the window, which disconnects.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		private MainForm _form = new MainForm();

		public MainFormTests()
		{
			_form.Show();
		}

		public void Dispose()
		{
			_form.Close();
		}

		private T Find<T>(string name) where T : Control
		{
			return (T)_form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Waits while the window handles its messages, as a user's session does.
		/// </summary>
		private void WaitFor(Func<bool> condition, Func<string> seen)
		{
			Device.WaitFor(() => { Application.DoEvents(); return condition(); }, seen);
		}

		/// <summary>
		/// Once a modal form with this title shows, runs the action on it.
		/// </summary>
		private static void WhenShown(string title, Action<Form> action)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += (sender, e) =>
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open.Text == title)
					{
						timer.Stop();
						action(open);
						return;
					}
				}
			};
			timer.Start();
		}

		private void Connect()
		{
			Find<ComboBox>("portCombo").Text = Device.Port;
			Find<Button>("connectBtn").PerformClick();
			WaitFor(() => Find<Button>("sendBtn").Enabled, () => Find<Label>("statusLabel").Text);
		}

		private void SendLine(string line)
		{
			Find<TextBox>("inputTextBox").Text = line;
			Find<Button>("sendBtn").PerformClick();
			TextBox received = Find<TextBox>("receivedTextBox");
			WaitFor(() => received.Text.Contains(line), () => received.Text);
		}

		[Fact]
		public void BadPortShowsErrorThenConnectAndSendLine()
		{
			bool shown = false;
			WhenShown("Connect Failed", box => { shown = true; box.Close(); });
			Find<Button>("connectBtn").PerformClick();
			Assert.True(shown);
			Assert.False(Find<Button>("sendBtn").Enabled);

			Connect();
			SendLine("hello");
			Assert.Equal("hello\r\n", Find<TextBox>("sentTextBox").Text);
		}

		[Fact]
		public void CaptureWritesReceivedTextToFile()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			Connect();
			SendLine("before");

			WhenShown("Capture Response Text", dialog =>
			{
				dialog.Controls.Find("fileTextBox", true)[0].Text = path;
				((Button)dialog.Controls.Find("captureBtn", true)[0]).PerformClick();
			});
			Button capture = Find<Button>("captureBtn");
			capture.PerformClick();
			Assert.Equal("Stop Capture", capture.Text);
			SendLine("captured");
			capture.PerformClick();

			Assert.Equal("captured", File.ReadAllLines(path)[0]);
		}
	}
}
