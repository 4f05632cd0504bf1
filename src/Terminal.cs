using System;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using System.IO;

namespace WelveVia
{
	public class TextUpdateEventArgs : EventArgs
	{
		public readonly string TheText;
		
		public TextUpdateEventArgs(string text)
		{
			TheText = text;
		}
	}

	/// <summary>
	/// Handler for serial text updates
	/// </summary>
	/// <param name="sender">sender instance</param>
	/// <param name="textArgs">The updated text</param>
	internal delegate void TextUpdateEventHandler(
		object sender,
		TextUpdateEventArgs textArgs);

	/// <summary>
	/// Receive appends incoming characters to _responseString under the mutex. Every 50 ms the
	/// timer moves them into _responseText and raises RecvdTextEvent. Events fire on timer, file or
	/// caller threads, so UI handlers must marshal.
	/// </summary>
	class Terminal
	{
		private int _interCharDelay, _interLineDelay;
		private SerialPort _myCom;
		private Thread _receiveThread;
		private Thread _sendFileThread;
		/// <summary>
		/// Static and shared by all instances; SendFile overwrites it, and UpdateFirmware reuses
		/// whatever was set last.
		/// </summary>
		private static string _terminator = "\r";
		private string _responseString = "";
		private string _responseText = "";
		private System.Timers.Timer _myTimer = new System.Timers.Timer();
		/// <summary>
		/// Static, so every Terminal instance serializes on it. A Mutex must be released on the
		/// thread that acquired it.
		/// </summary>
		private static Mutex _mutex = new System.Threading.Mutex();

		public event TextUpdateEventHandler RecvdTextEvent;
		public event TextUpdateEventHandler SentTextEvent;

		public Terminal()
		{
			// Matches the 50 ms sleep in Receive.
			_myTimer.Interval = 50.0;
			_myTimer.Elapsed += new ElapsedEventHandler(_myTimer_Elapsed);
		}

		//Properties
		public bool Connected
		{
			//Returns status (true/false) of port connection
			get 
			{
				if (_myCom == null)
					return false;
				else
					return _myCom.IsOpen;
			}
		}

		public bool FileSending
		{
			//Returns status (true/false) of file sending thread
			get
			{
				if (_sendFileThread == null)
					return false;
				else
					return _sendFileThread.IsAlive;
			}
		}	

		//Timer Event that appends new response text and raises the update event
		private void _myTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			//Acquire Mutex
			_mutex.WaitOne();
			try
			{
				if (_responseString != "")
				{
					_responseText += _responseString;
					_responseString = "";
					// Handlers receive the whole accumulated text, not just the new part. They run
					// while the mutex is held, which stalls Receive until they return.
					UpdateResponseText(_responseText);
				}				
			}
			catch (Exception)
			{
			}
			//Release Mutex
			_mutex.ReleaseMutex();
		}

		/// <summary>
		/// Receive the datalogger response text
		/// </summary>
		private void Receive()
		{
			
			try
			{
				while (true)
				{
					if (!_myCom.IsOpen)//Port not open
						System.Threading.Thread.Sleep(5);
					else
					{
						//Acquire Mutex
						_mutex.WaitOne();
						try
						{
							//Read any bytes available and append to response string
							while (_myCom.BytesToRead > 0)
							{
								char b = (char)_myCom.ReadChar();
								// Drops XOFF (19), XON (17) and NUL characters.
								if  (!(b.Equals((char)19) || b.Equals((char)17) || b.Equals((char)0)))
									_responseString += b.ToString();
							}
						}
						finally
						{
							//Release Mutex
							_mutex.ReleaseMutex();
						}
						//Let the clock update
						System.Threading.Thread.Sleep(50);
					}
				}
			}
			catch (System.IO.IOException)
			{
				// Reading a closed port raises IOException, which ends this thread.
				System.Threading.Thread.CurrentThread.Abort();			
			}
			catch(System.ObjectDisposedException)
			{
				if (_receiveThread != null)
					_receiveThread = null;
			}
			catch (System.InvalidOperationException)
			{
				// BytesToRead and ReadChar on a port that is already closed raise this; the thread ends.
			}
		}

		/// <summary>
		/// Exceptions in here are swallowed, so a failed file send only shows as FileSending
		/// turning false. Blank lines are not sent, but they still cost the inter-line delay.
		/// </summary>
		private void FileSend(object name)
		{
			string fileName = (string)name;
			try
			{
				StreamReader myReader = null;

				try
				{
					if ((myReader = File.OpenText(fileName)) != null)
					{
						//Read file contents into string
						string txt = myReader.ReadLine();
						while (txt != null)
						{
							if (txt != "" )
							{
								SendLine(txt, _terminator);
							}
							System.Threading.Thread.Sleep(_interLineDelay);
							txt = myReader.ReadLine();
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					if (myReader != null)
						myReader.Close();
				}
			}
			catch (IOException)
			{
				System.Threading.Thread.CurrentThread.Abort();
			}
		}

		private void SendChars(string serTxt)
		{
			char[] theBytes;
			
			foreach (char letter in serTxt)
			{
				theBytes = new char[1];
				theBytes[0] = letter;
				// The delay follows every character, the last one included. For example, 10
				// characters at 20 ms take about 200 ms plus transmission time.
				_myCom.Write(theBytes, 0, 1);
				System.Threading.Thread.Sleep(_interCharDelay);
			}
		}

		private void UpdateResponseText(string txt)
		{
			if (RecvdTextEvent != null)
			{
				RecvdTextEvent(this, new TextUpdateEventArgs(txt));
			}
		}

		private void UpdateSentText(string txt)
		{
			if (SentTextEvent != null)
			{
				SentTextEvent(this, new TextUpdateEventArgs(txt));
			}
		}

		//Public methods
		//Create a new Serial port object
		public void InitSerialPort(string comName, int[] prams, 
			System.IO.Ports.Parity parity, System.IO.Ports.StopBits stops, System.IO.Ports.Handshake flowCtrl)
		{
			// prams holds baud rate, data bits, inter-character delay (ms) and inter-line delay
			// (ms), in that order, and needs at least four elements.
			this._myCom = new SerialPort(comName, prams[0], parity, prams[1], stops);
			this._myCom.Handshake = flowCtrl;
			this._interCharDelay = prams[2];
			this._interLineDelay = prams[3];
			// Writes and flushes fail with a timeout after 3 s.
			this._myCom.ReadTimeout = 3000;
			this._myCom.WriteTimeout = 3000;
			try
			{
				this._myCom.DiscardNull = true;
			}
			catch (NotImplementedException)
			{
				// Mono has no DiscardNull; Receive drops NUL itself.
			}
			this._myCom.RtsEnable = false;//for RS-485 comms
			this._myCom.DtrEnable = true;//for RS-232, wake up device
		}
		
		//Initiate a serial port connection with a specific serial port
		public void DataLoggerConnect()
		{
			// InitSerialPort must run first, or _myCom is null here.
			if (_myCom.IsOpen)
				return;

			_myCom.Open();

			if (_myCom.IsOpen)
			{
				// Gives the port 50 ms to settle, then sends a CR to wake the device.
				Thread.Sleep(50);
				//Wake up the serial port device
				try
				{
					_myCom.Write("\r");
					_myCom.BaseStream.Flush();
				}
				catch (Exception)
				{
					throw;
				}
			}
			else
				throw new InvalidOperationException("Device not connected!");

			try
			{
				// The receive thread starts only after the port is open, and the timer starts
				// after the thread.
				_receiveThread = new Thread(new ThreadStart(this.Receive));
				_receiveThread.Start();
				_myTimer.Start(); 
			}
			catch (System.Threading.ThreadStartException)
			{
				if (_myCom != null)
				{
					if (_myCom.IsOpen)
						_myCom.Close();
				}
				throw;
			}
		}

		public void ClearResponse()
		{
			_mutex.WaitOne();
			_responseText = "";
			_responseString = "";
			_mutex.ReleaseMutex();
		}

		//End an existing serial port connection
		public void DataLoggerDisconnect()
		{
			//if port exists
			if (_myCom == null)
				return;			     

			_myCom.Close();

			if (!_myCom.IsOpen && _receiveThread != null)
				_receiveThread.Abort();

			_myTimer.Stop();
		}

		//Send text string as is, without appending a line terminator
		public void SendData(string txt, string newLine)
		{
			//Raise an exception if something goes wrong
			try
			{
				//Acquire Mutex
				_mutex.WaitOne();
				//Send the data
				if (_myCom.IsOpen)
				{
					//Send text one character at a time,
					//with the configured inter-character delay
					SendChars(txt);

					//Wait until the output buffer needs transmitting 
					//to raise timeout exception for failure to write data;
					_myCom.BaseStream.Flush();	

					// The echo always ends in "\r\n", even though no terminator was written to the
					// port.
					UpdateSentText(txt+"\r\n");
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				//Release Mutex
				_mutex.ReleaseMutex();
			}
		}

		public void SendFile(string fileName, string lineTerm)
		{
			_terminator = lineTerm;
			_sendFileThread = new Thread(new ParameterizedThreadStart(this.FileSend));
			_sendFileThread.Start(fileName);
		}

		//Send line of text terminated with passed string as new line
		///<param name="txt">message to send</param>
		///<param name="newLine">End of Line characters appended to the message</param>
		public void SendLine(string txt, string newLine)
		{
			//Set line terminator
			_myCom.NewLine = newLine;
			//Raise an exception if something goes wrong
			try
			{
				//Send the data
				if (_myCom.IsOpen)
				{
					// Both branches send txt followed by newLine; only the pacing differs.
					if (_interCharDelay == 0)
					{
						//Send the terminated text with no delay
						_myCom.WriteLine(txt);
					}
					else
					{
						//Emulate teletype with variable inter-character time
						SendChars(txt + newLine);
					}
					//Wait until the output buffer needs transmitting 
					//to raise timeout exception for failure to write data;
					_myCom.BaseStream.Flush();	//See System.IO.Ports documentation;
					UpdateSentText(txt + "\r\n");
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void UpdateFirmware(string fileName)
		{
			_sendFileThread = new Thread(new ParameterizedThreadStart(this.FileSend));
			_sendFileThread.Start(fileName);
		}	

		public void WriteCapturedText(string text, string file)
		{
			string[] theLines = null;
			StreamWriter myFile = null;
			//Convert \r\n to just \n
			text = text.Replace("\r\n", "\n");
			// "A\r\nB\r\n" splits into "A", "B" and "". WriteLine then writes three lines, the
			// last one blank.
			theLines = text.Split('\n');
			try
			{
				// CreateText overwrites any existing file.
				myFile = File.CreateText(file);
				//Write each line of text one-at-a-time
				foreach (string line in theLines)
				{
					myFile.WriteLine(line);
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				//Close the file
				if (myFile != null)
					myFile.Dispose();
			}
		}
	}
}
