using System;
using System.Windows.Forms;

namespace WelveVia
{
	/// <summary>
	/// The program's start: runs the main window.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
