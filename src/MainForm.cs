/*
 * Provides a window for talking to a serial device through one Terminal instance. The port is
 * configured from the combo boxes and up-downs and is opened by Connect. Typed text, whole files
 * and firmware files are sent through Terminal with the chosen terminator. Terminal reports
 * received and sent text through two events, which are marshalled onto the UI thread. A 200 ms
 * timer polls Terminal's state to enable the buttons, and the Capture button toggles between
 * choosing a file and writing the shown response into it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;

namespace WelveVia
{
	/// <summary>
	/// The main window: the port settings and the controls of the one Terminal it keeps.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private Label portLabel;
		private ComboBox portCombo;
		private Label baudLabel;
		private ComboBox baudCombo;
		private Label dataBitsLabel;
		private NumericUpDown dataBitsUpDown;
		private Label parityLabel;
		private ComboBox parityCombo;
		private Label stopBitsLabel;
		private ComboBox stopBitsCombo;
		private Label handshakeLabel;
		private ComboBox handshakeCombo;
		private Label charDelayLabel;
		private NumericUpDown charDelayUpDown;
		private Label lineDelayLabel;
		private NumericUpDown lineDelayUpDown;
		private Label terminatorLabel;
		private ComboBox terminatorCombo;
		private Button connectBtn;
		private Button disconnectBtn;
		private TextBox inputTextBox;
		private Button sendBtn;
		private Button sendDataBtn;
		private Button sendFileBtn;
		private Button firmwareBtn;
		private Button clearBtn;
		private Button captureBtn;
		private TextBox receivedTextBox;
		private TextBox sentTextBox;
		private Label statusLabel;
		private Timer statusTimer;
		private IContainer components = null;

		/// <summary>
		/// The line terminators in the order of terminatorCombo's items.
		/// </summary>
		private static readonly string[] terminators = { "\r", "\n", "\r\n" };
		/// <summary>
		/// The form's only Terminal; every handler below goes through it, so connection state lives
		/// here and not in the controls.
		/// </summary>
		private Terminal terminal = new Terminal();
		/// <summary>
		/// The file that the response is captured to; empty while not capturing.
		/// </summary>
		private string captureFile = "";

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.portLabel = new Label();
			this.portCombo = new ComboBox();
			this.baudLabel = new Label();
			this.baudCombo = new ComboBox();
			this.dataBitsLabel = new Label();
			this.dataBitsUpDown = new NumericUpDown();
			this.parityLabel = new Label();
			this.parityCombo = new ComboBox();
			this.stopBitsLabel = new Label();
			this.stopBitsCombo = new ComboBox();
			this.handshakeLabel = new Label();
			this.handshakeCombo = new ComboBox();
			this.charDelayLabel = new Label();
			this.charDelayUpDown = new NumericUpDown();
			this.lineDelayLabel = new Label();
			this.lineDelayUpDown = new NumericUpDown();
			this.terminatorLabel = new Label();
			this.terminatorCombo = new ComboBox();
			this.connectBtn = new Button();
			this.disconnectBtn = new Button();
			this.inputTextBox = new TextBox();
			this.sendBtn = new Button();
			this.sendDataBtn = new Button();
			this.sendFileBtn = new Button();
			this.firmwareBtn = new Button();
			this.clearBtn = new Button();
			this.captureBtn = new Button();
			this.receivedTextBox = new TextBox();
			this.sentTextBox = new TextBox();
			this.statusLabel = new Label();
			this.statusTimer = new Timer(this.components);
			this.SuspendLayout();
			// 
			// portLabel
			// 
			this.portLabel.AutoSize = true;
			this.portLabel.Location = new Point(12, 12);
			this.portLabel.Name = "portLabel";
			this.portLabel.Text = "Port:";
			// 
			// portCombo
			// 
			this.portCombo.Location = new Point(12, 28);
			this.portCombo.Name = "portCombo";
			this.portCombo.Size = new Size(160, 21);
			// 
			// baudLabel
			// 
			this.baudLabel.AutoSize = true;
			this.baudLabel.Location = new Point(180, 12);
			this.baudLabel.Name = "baudLabel";
			this.baudLabel.Text = "Baud Rate:";
			// 
			// baudCombo
			// 
			this.baudCombo.Items.AddRange(new object[] {
				"1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200"});
			this.baudCombo.Location = new Point(180, 28);
			this.baudCombo.Name = "baudCombo";
			this.baudCombo.Size = new Size(80, 21);
			this.baudCombo.Text = "9600";
			// 
			// dataBitsLabel
			// 
			this.dataBitsLabel.AutoSize = true;
			this.dataBitsLabel.Location = new Point(268, 12);
			this.dataBitsLabel.Name = "dataBitsLabel";
			this.dataBitsLabel.Text = "Data Bits:";
			// 
			// dataBitsUpDown
			// 
			this.dataBitsUpDown.Location = new Point(268, 28);
			this.dataBitsUpDown.Maximum = new decimal(8);
			this.dataBitsUpDown.Minimum = new decimal(5);
			this.dataBitsUpDown.Name = "dataBitsUpDown";
			this.dataBitsUpDown.Size = new Size(60, 20);
			this.dataBitsUpDown.Value = new decimal(8);
			// 
			// parityLabel
			// 
			this.parityLabel.AutoSize = true;
			this.parityLabel.Location = new Point(336, 12);
			this.parityLabel.Name = "parityLabel";
			this.parityLabel.Text = "Parity:";
			// 
			// parityCombo
			// 
			this.parityCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.parityCombo.Items.AddRange(Enum.GetNames(typeof(Parity)));
			this.parityCombo.Location = new Point(336, 28);
			this.parityCombo.Name = "parityCombo";
			this.parityCombo.Size = new Size(80, 21);
			this.parityCombo.Text = "None";
			// 
			// stopBitsLabel
			// 
			this.stopBitsLabel.AutoSize = true;
			this.stopBitsLabel.Location = new Point(424, 12);
			this.stopBitsLabel.Name = "stopBitsLabel";
			this.stopBitsLabel.Text = "Stop Bits:";
			// 
			// stopBitsCombo
			// 
			this.stopBitsCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.stopBitsCombo.Items.AddRange(new object[] {"One", "OnePointFive", "Two"});
			this.stopBitsCombo.Location = new Point(424, 28);
			this.stopBitsCombo.Name = "stopBitsCombo";
			this.stopBitsCombo.Size = new Size(100, 21);
			this.stopBitsCombo.Text = "One";
			// 
			// handshakeLabel
			// 
			this.handshakeLabel.AutoSize = true;
			this.handshakeLabel.Location = new Point(532, 12);
			this.handshakeLabel.Name = "handshakeLabel";
			this.handshakeLabel.Text = "Handshake:";
			// 
			// handshakeCombo
			// 
			this.handshakeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.handshakeCombo.Items.AddRange(Enum.GetNames(typeof(Handshake)));
			this.handshakeCombo.Location = new Point(532, 28);
			this.handshakeCombo.Name = "handshakeCombo";
			this.handshakeCombo.Size = new Size(140, 21);
			this.handshakeCombo.Text = "None";
			// 
			// charDelayLabel
			// 
			this.charDelayLabel.AutoSize = true;
			this.charDelayLabel.Location = new Point(12, 58);
			this.charDelayLabel.Name = "charDelayLabel";
			this.charDelayLabel.Text = "Char Delay (ms):";
			// 
			// charDelayUpDown
			// 
			this.charDelayUpDown.Location = new Point(12, 74);
			this.charDelayUpDown.Maximum = new decimal(1000);
			this.charDelayUpDown.Name = "charDelayUpDown";
			this.charDelayUpDown.Size = new Size(100, 20);
			// 
			// lineDelayLabel
			// 
			this.lineDelayLabel.AutoSize = true;
			this.lineDelayLabel.Location = new Point(120, 58);
			this.lineDelayLabel.Name = "lineDelayLabel";
			this.lineDelayLabel.Text = "Line Delay (ms):";
			// 
			// lineDelayUpDown
			// 
			this.lineDelayUpDown.Location = new Point(120, 74);
			this.lineDelayUpDown.Maximum = new decimal(10000);
			this.lineDelayUpDown.Name = "lineDelayUpDown";
			this.lineDelayUpDown.Size = new Size(100, 20);
			// 
			// terminatorLabel
			// 
			this.terminatorLabel.AutoSize = true;
			this.terminatorLabel.Location = new Point(228, 58);
			this.terminatorLabel.Name = "terminatorLabel";
			this.terminatorLabel.Text = "Terminator:";
			// 
			// terminatorCombo
			// 
			this.terminatorCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.terminatorCombo.Items.AddRange(new object[] {"CR", "LF", "CR+LF"});
			this.terminatorCombo.Location = new Point(228, 74);
			this.terminatorCombo.Name = "terminatorCombo";
			this.terminatorCombo.Size = new Size(80, 21);
			this.terminatorCombo.Text = "CR";
			// 
			// connectBtn
			// 
			this.connectBtn.Location = new Point(336, 72);
			this.connectBtn.Name = "connectBtn";
			this.connectBtn.Size = new Size(100, 24);
			this.connectBtn.Text = "Connect";
			this.connectBtn.Click += new System.EventHandler(this.connectBtn_Click);
			// 
			// disconnectBtn
			// 
			this.disconnectBtn.Location = new Point(442, 72);
			this.disconnectBtn.Name = "disconnectBtn";
			this.disconnectBtn.Size = new Size(100, 24);
			this.disconnectBtn.Text = "Disconnect";
			this.disconnectBtn.Click += new System.EventHandler(this.disconnectBtn_Click);
			// 
			// inputTextBox
			// 
			this.inputTextBox.Location = new Point(12, 110);
			this.inputTextBox.Name = "inputTextBox";
			this.inputTextBox.Size = new Size(424, 20);
			// 
			// sendBtn
			// 
			this.sendBtn.Location = new Point(442, 108);
			this.sendBtn.Name = "sendBtn";
			this.sendBtn.Size = new Size(100, 24);
			this.sendBtn.Text = "Send";
			this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);
			// 
			// sendDataBtn
			// 
			this.sendDataBtn.Location = new Point(548, 108);
			this.sendDataBtn.Name = "sendDataBtn";
			this.sendDataBtn.Size = new Size(100, 24);
			this.sendDataBtn.Text = "Send As Is";
			this.sendDataBtn.Click += new System.EventHandler(this.sendDataBtn_Click);
			// 
			// sendFileBtn
			// 
			this.sendFileBtn.Location = new Point(12, 140);
			this.sendFileBtn.Name = "sendFileBtn";
			this.sendFileBtn.Size = new Size(100, 24);
			this.sendFileBtn.Text = "Send File...";
			this.sendFileBtn.Click += new System.EventHandler(this.sendFileBtn_Click);
			// 
			// firmwareBtn
			// 
			this.firmwareBtn.Location = new Point(118, 140);
			this.firmwareBtn.Name = "firmwareBtn";
			this.firmwareBtn.Size = new Size(120, 24);
			this.firmwareBtn.Text = "Update Firmware...";
			this.firmwareBtn.Click += new System.EventHandler(this.firmwareBtn_Click);
			// 
			// clearBtn
			// 
			this.clearBtn.Location = new Point(244, 140);
			this.clearBtn.Name = "clearBtn";
			this.clearBtn.Size = new Size(100, 24);
			this.clearBtn.Text = "Clear";
			this.clearBtn.Click += new System.EventHandler(this.clearBtn_Click);
			// 
			// captureBtn
			// 
			this.captureBtn.Location = new Point(350, 140);
			this.captureBtn.Name = "captureBtn";
			this.captureBtn.Size = new Size(100, 24);
			this.captureBtn.Text = "Capture...";
			this.captureBtn.Click += new System.EventHandler(this.captureBtn_Click);
			// 
			// receivedTextBox
			// 
			this.receivedTextBox.Location = new Point(12, 174);
			this.receivedTextBox.Multiline = true;
			this.receivedTextBox.Name = "receivedTextBox";
			this.receivedTextBox.ReadOnly = true;
			this.receivedTextBox.ScrollBars = ScrollBars.Vertical;
			this.receivedTextBox.Size = new Size(660, 220);
			// 
			// sentTextBox
			// 
			this.sentTextBox.Location = new Point(12, 402);
			this.sentTextBox.Multiline = true;
			this.sentTextBox.Name = "sentTextBox";
			this.sentTextBox.ReadOnly = true;
			this.sentTextBox.ScrollBars = ScrollBars.Vertical;
			this.sentTextBox.Size = new Size(660, 90);
			// 
			// statusLabel
			// 
			this.statusLabel.AutoSize = true;
			this.statusLabel.Location = new Point(12, 500);
			this.statusLabel.Name = "statusLabel";
			// 
			// statusTimer
			// 
			this.statusTimer.Enabled = true;
			this.statusTimer.Interval = 200;
			this.statusTimer.Tick += new System.EventHandler(this.statusTimer_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(684, 522);
			this.Controls.AddRange(new Control[] {
				this.portLabel, this.portCombo, this.baudLabel, this.baudCombo, this.dataBitsLabel,
				this.dataBitsUpDown, this.parityLabel, this.parityCombo, this.stopBitsLabel,
				this.stopBitsCombo, this.handshakeLabel, this.handshakeCombo, this.charDelayLabel,
				this.charDelayUpDown, this.lineDelayLabel, this.lineDelayUpDown,
				this.terminatorLabel, this.terminatorCombo, this.connectBtn, this.disconnectBtn,
				this.inputTextBox, this.sendBtn, this.sendDataBtn, this.sendFileBtn,
				this.firmwareBtn, this.clearBtn, this.captureBtn, this.receivedTextBox,
				this.sentTextBox, this.statusLabel});
			this.Name = "MainForm";
			this.Text = "WelveVia";
			this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Ports are listed once at construction, so a device plugged in later appears only
			// after restarting the form.
			this.portCombo.Items.AddRange(SerialPort.GetPortNames());
			this.terminal.RecvdTextEvent += new TextUpdateEventHandler(this.terminal_RecvdTextEvent);
			this.terminal.SentTextEvent += new TextUpdateEventHandler(this.terminal_SentTextEvent);
			// Runs one tick immediately so the buttons and status match the disconnected state
			// before the timer first fires.
			statusTimer_Tick(this, EventArgs.Empty);
		}

		private string Terminator
		{
			// The index into terminators relies on the combo items being in the same order: "CR"
			// maps to "\r", "LF" to "\n" and "CR+LF" to "\r\n".
			get { return terminators[this.terminatorCombo.SelectedIndex]; }
		}

		/// <summary>
		/// Terminal raises its events on timer and file threads while it holds its mutex, so
		/// they are marshalled with BeginInvoke; Invoke would deadlock against a send.
		/// </summary>
		private void terminal_RecvdTextEvent(object sender, TextUpdateEventArgs textArgs)
		{
			// The received event carries the whole response, so the box is replaced rather than
			// appended to.
			this.BeginInvoke(new MethodInvoker(delegate { this.receivedTextBox.Text = textArgs.TheText; }));
		}

		private void terminal_SentTextEvent(object sender, TextUpdateEventArgs textArgs)
		{
			// The sent event carries only the new text, so it is appended.
			this.BeginInvoke(new MethodInvoker(delegate { this.sentTextBox.AppendText(textArgs.TheText); }));
		}

		/// <summary>
		/// Shows the connection state and enables the buttons that need an open port.
		/// </summary>
		private void statusTimer_Tick(object sender, System.EventArgs e)
		{
			// Read once so that the label and all the buttons agree within one tick.
			bool connected = this.terminal.Connected;
			this.statusLabel.Text = (connected ? "Connected" : "Not connected")
				+ (this.terminal.FileSending ? "; sending file..." : "");
			this.connectBtn.Enabled = !connected;
			this.disconnectBtn.Enabled = connected;
			this.sendBtn.Enabled = connected;
			this.sendDataBtn.Enabled = connected;
			this.sendFileBtn.Enabled = connected;
			this.firmwareBtn.Enabled = connected;
		}

		private void connectBtn_Click(object sender, System.EventArgs e)
		{
			try
			{
				// prams holds baud rate, data bits, inter-character and inter-line delay.
				int[] prams = { int.Parse(this.baudCombo.Text), (int)this.dataBitsUpDown.Value,
					(int)this.charDelayUpDown.Value, (int)this.lineDelayUpDown.Value };
				// The parity, stop-bit and handshake names parse back into enums because those
				// combos hold exactly the enum names. A non-numeric baud text makes int.Parse
				// throw, which the catch below reports.
				this.terminal.InitSerialPort(this.portCombo.Text, prams,
					(Parity)Enum.Parse(typeof(Parity), this.parityCombo.Text),
					(StopBits)Enum.Parse(typeof(StopBits), this.stopBitsCombo.Text),
					(Handshake)Enum.Parse(typeof(Handshake), this.handshakeCombo.Text));
				// The port must be initialised before connecting, because DataLoggerConnect uses
				// the settings just passed.
				this.terminal.DataLoggerConnect();
			}
			catch (Exception ex)
			{
				// Any failure, from parsing or from the port, is shown to the user and not
				// rethrown. The timer then reflects whatever state Terminal was left in.
				MessageBox.Show(ex.Message, "Connect Failed", MessageBoxButtons.OK);
			}
		}

		private void disconnectBtn_Click(object sender, System.EventArgs e)
		{
			this.terminal.DataLoggerDisconnect();
		}

		private void sendBtn_Click(object sender, System.EventArgs e)
		{
			this.terminal.SendLine(this.inputTextBox.Text, Terminator);
		}

		private void sendDataBtn_Click(object sender, System.EventArgs e)
		{
			// Unlike SendLine, this sends the text as typed, but it still passes the terminator.
			this.terminal.SendData(this.inputTextBox.Text, Terminator);
		}

		/// <summary>
		/// Returns the file chosen to send, or an empty string on Cancel.
		/// </summary>
		private string ChooseFile()
		{
			OpenFileDialog choose = new OpenFileDialog();

			if (choose.ShowDialog() == DialogResult.OK)
				return choose.FileName;
			// Callers treat an empty name as Cancel and send nothing.
			return "";
		}

		private void sendFileBtn_Click(object sender, System.EventArgs e)
		{
			string file = ChooseFile();
			if (file.Length > 0)
				this.terminal.SendFile(file, Terminator);
		}

		private void firmwareBtn_Click(object sender, System.EventArgs e)
		{
			string file = ChooseFile();
			if (file.Length > 0)
				this.terminal.UpdateFirmware(file);
		}

		private void clearBtn_Click(object sender, System.EventArgs e)
		{
			this.terminal.ClearResponse();
			this.receivedTextBox.Clear();
		}

		/// <summary>
		/// Starts a capture into a chosen .txt file with the response cleared, or, while capturing,
		/// writes the response text to that file.
		/// </summary>
		private void captureBtn_Click(object sender, System.EventArgs e)
		{
			// An empty captureFile means no capture is running, so each click toggles between the
			// two branches.
			if (this.captureFile.Length == 0)
			{
				using (CaptureFileDialog dialog = new CaptureFileDialog())
					this.captureFile = dialog.GetFile();
				if (this.captureFile.Length > 0)
				{
					// Reuses the Clear handler so that the capture starts from an empty response
					// in both Terminal and the text box.
					clearBtn_Click(sender, e);
					this.captureBtn.Text = "Stop Capture";
				}
			}
			else
			{
				// Writes what the text box shows at the moment of stopping, then resets so the
				// next click starts a new capture.
				this.terminal.WriteCapturedText(this.receivedTextBox.Text, this.captureFile);
				this.captureFile = "";
				this.captureBtn.Text = "Capture...";
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The receive thread keeps the process alive until the port is disconnected.
			if (this.terminal.Connected)
				this.terminal.DataLoggerDisconnect();
		}
	}
}
