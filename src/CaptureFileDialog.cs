/*
 * Shows a modal dialog that asks for a path for captured text and returns it from GetFile. On
 * Start, an existing file needs overwrite consent and a new path must end in ".txt". Otherwise
 * GetFile calls itself to show the dialog again. Cancel returns "".
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace WelveVia
{
	/// <summary>
	/// Summary description for CaptureFileDialog.
	/// </summary>
	public class CaptureFileDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label fileDescribe;
		private System.Windows.Forms.TextBox fileTextBox;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Button browseBtn;
		private System.Windows.Forms.Button captureBtn;
		private System.Windows.Forms.Button cancelBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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
			this.fileDescribe = new System.Windows.Forms.Label();
			this.fileTextBox = new System.Windows.Forms.TextBox();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.browseBtn = new System.Windows.Forms.Button();
			this.captureBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// fileDescribe
			// 
			this.fileDescribe.AutoSize = true;
			this.fileDescribe.Location = new System.Drawing.Point(12, 31);
			this.fileDescribe.Name = "fileDescribe";
			this.fileDescribe.Size = new System.Drawing.Size(59, 13);
			this.fileDescribe.TabIndex = 0;
			this.fileDescribe.Text = "Select File:";
			// 
			// fileTextBox
			// 
			this.fileTextBox.Location = new System.Drawing.Point(15, 47);
			this.fileTextBox.Name = "fileTextBox";
			this.fileTextBox.Size = new System.Drawing.Size(271, 20);
			this.fileTextBox.TabIndex = 1;
			// 
			// browseBtn
			// 
			this.browseBtn.Location = new System.Drawing.Point(292, 44);
			this.browseBtn.Name = "browseBtn";
			this.browseBtn.Size = new System.Drawing.Size(80, 24);
			this.browseBtn.TabIndex = 2;
			this.browseBtn.Text = "Browse";
			this.browseBtn.UseVisualStyleBackColor = true;
			this.browseBtn.Click += new System.EventHandler(this.browseBtn_Click);
			// 
			// captureBtn
			// 
			this.captureBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.captureBtn.Location = new System.Drawing.Point(100, 84);
			this.captureBtn.Name = "captureBtn";
			this.captureBtn.Size = new System.Drawing.Size(80, 24);
			this.captureBtn.TabIndex = 3;
			this.captureBtn.Text = "Start";
			this.captureBtn.UseVisualStyleBackColor = true;
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(201, 84);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(80, 24);
			this.cancelBtn.TabIndex = 4;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.UseVisualStyleBackColor = true;
			// 
			// CaptureFileDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(384, 120);
			this.ControlBox = false;
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.captureBtn);
			this.Controls.Add(this.browseBtn);
			this.Controls.Add(this.fileTextBox);
			this.Controls.Add(this.fileDescribe);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "CaptureFileDialog";
			this.Text = "CaptureFileDialog";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public CaptureFileDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Text = "Capture Response Text";
			this.fileDescribe.Text = "Select File for Captured Text:";
		}

		public CaptureFileDialog(string title, string description)
		{
			InitializeComponent();
			this.Text = title;
			// An empty description keeps the designer's "Select File:" label.
			if (description.Length > 0)
				this.fileDescribe.Text = description;
		}

		public string GetFile()
		{
			string filename = "", extension = "";

			this.CenterToParent();
			DialogResult result = this.ShowDialog();

			// Cancel or Escape (CancelButton) skips every check and returns "".
			if (result == DialogResult.OK)
			{
				filename = this.fileTextBox.Text;
				if (System.IO.File.Exists(filename))
				{
					if (System.Windows.Forms.MessageBox.Show
						("Selected File Exists! Is it OK to overwrite this file?", "File Exists", 
						MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
					{
						// Answering No shows the dialog again and returns whatever that nested
						// call yields, including "" if it is cancelled.
						filename = GetFile();
					}
				}
				else
				{
					extension = Path.GetExtension(filename);
					// The comparison is case-sensitive, so "log.TXT" gives ".TXT" and is rejected.
					// A path with no extension gives "" and is rejected too.
					if (!extension.Equals(".txt"))
					{
						MessageBox.Show
							("Selected file is not a text file (.txt)! Please try again.", "File Extension Incorrect",
							MessageBoxButtons.OK);
						filename = GetFile();
					}
				}								
			}
			return filename;
		}

		private void browseBtn_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog choose = new FolderBrowserDialog();

			if (choose.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// SelectedPath is a folder, so a file name must still be typed after it. For
				// example, "C:\data" is not an existing file and has extension "", so GetFile
				// rejects it.
				this.fileTextBox.Text = choose.SelectedPath;
			}
		}
	}
}
