/*
 * Shows an error report dialog built from two overlapping panels: a report panel with the
 * exception details, and a result panel that appears after sending. ShowError fills in the details
 * and keeps the raw parts in fields. The send button posts those parts, plus the displayed
 * message, to a web endpoint. It then shows the server's reply, or a thank-you text when the reply
 * is empty or the upload fails. Translated captions replace the designer defaults right after the
 * controls are built.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Net;

namespace BugReporting
{
	internal class BugReportForm : Form
	{
		/// <summary>
		/// innerText, dataText and exceptionText keep the raw parts from ShowError, so sending
		/// posts them separately rather than as the combined details text.
		/// </summary>
		private string innerText;

		private string dataText;

		private string exceptionText;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Panel resultPanel;

		private System.Windows.Forms.Button copyButton;

		private System.Windows.Forms.RichTextBox resultTextBox;

		private System.Windows.Forms.Button resultCloseButton;

		private System.Windows.Forms.Panel reportPanel;

		private System.Windows.Forms.TextBox messageTextBox;

		private System.Windows.Forms.Button closeButton;

		private System.Windows.Forms.Button sendButton;

		private System.Windows.Forms.TextBox detailsTextBox;

		private System.Windows.Forms.Label detailsLabel;

		private System.Windows.Forms.Label titleLabel;

		private System.Windows.Forms.Label sendingLabel;

		public BugReportForm()
		{
			InitializeComponent();
			// Must run after InitializeComponent, because the controls it captions are created
			// there; on an exception, captions not yet set keep their English defaults.
			ApplyTranslations();
		}

		public void ShowError(string exception, string data, string inner, string message)
		{
			// The details box joins the three parts with CRLF and then gets an OS version line, so
			// it shows four sections. The message goes to its own read-only box and is read back
			// from there when sending.
			detailsTextBox.Text = exception + "\r\n" + data + "\r\n" + inner;
			innerText = inner;
			dataText = data;
			exceptionText = exception;
			messageTextBox.Text = message;
			detailsTextBox.Text += "\r\nOS version: " + Environment.OSVersion.ToString();
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private static string SendReport(string exception, string data, string inner, string message)
		{
			try
			{
				string text = "http://bugreports.example/bugReport/sendbug.php";
				var webClient = new WebClient();
				var nameValueCollection = new NameValueCollection();
				nameValueCollection.Add("version", AppInfo.GetVersion() + " " + LicenseChecker.GetEdition());
				nameValueCollection.Add("exception", exception);
				nameValueCollection.Add("data", data);
				nameValueCollection.Add("inner", inner);
				nameValueCollection.Add("exceptionmsg", message);
				nameValueCollection.Add("OSversion", Environment.OSVersion.ToString());
				// A failed language lookup is ignored, and the report goes out without a lang
				// field.
				try
				{
					string language = AppServices.AppContext.GetInstance().Settings.GetString("Language");
					nameValueCollection.Add("lang", language);
				}
				catch
				{
				}
				// Posts the values form-encoded and decodes the reply as UTF-8. Any exception
				// while building or sending falls to the outer catch and yields an empty string.
				byte[] responseBytes = webClient.UploadValues(text, "POST", nameValueCollection);
				string response = Encoding.UTF8.GetString(responseBytes);
				if (response != null)
				{
					return response;
				}
			}
			catch
			{
			}
			return "";
		}

		private void SendButton_Click(object sender, EventArgs e)
		{
			reportPanel.Visible = false;
			sendingLabel.Visible = true;
			string text = SendReport(exceptionText, dataText, innerText, messageTextBox.Text);
			resultPanel.Visible = true;
			// An empty result covers both an empty server reply and any failure inside SendReport.
			if (text.Length == 0)
			{
				resultTextBox.Text = "Thanks for reporting the error";
				return;
			}
			resultTextBox.Text = text;
		}

		private void ResultTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			try
			{
				Uri uri;
				// Only absolute http or https links in the reply are opened; other link text is
				// ignored, and errors from starting the process are swallowed.
				if (Uri.TryCreate(e.LinkText, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				{
					Process.Start(uri.AbsoluteUri);
				}
			}
			catch
			{
			}
		}

		private void ApplyTranslations()
		{
			try
			{
				titleLabel.Text = Localization2.Localizer.GetInstance().Translate("ERRDETECTED");
				detailsLabel.Text = Localization2.Localizer.GetInstance().Translate("ERRDETAILS");
				sendButton.Text = Localization2.Localizer.GetInstance().Translate("ERRSEND");
				closeButton.Text = Localization2.Localizer.GetInstance().Translate("CLOSE");
				resultCloseButton.Text = Localization2.Localizer.GetInstance().Translate("CLOSE");
				copyButton.Text = Localization2.Localizer.GetInstance().Translate("ERRCOPY");
			}
			catch
			{
			}
		}

		private void CopyButton_Click(object sender, EventArgs e)
		{
			try
			{
				Clipboard.SetDataObject(detailsTextBox.Text);
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(BugReportForm));
			resultPanel = new System.Windows.Forms.Panel();
			copyButton = new System.Windows.Forms.Button();
			resultTextBox = new System.Windows.Forms.RichTextBox();
			resultCloseButton = new System.Windows.Forms.Button();
			reportPanel = new System.Windows.Forms.Panel();
			messageTextBox = new System.Windows.Forms.TextBox();
			closeButton = new System.Windows.Forms.Button();
			sendButton = new System.Windows.Forms.Button();
			detailsTextBox = new System.Windows.Forms.TextBox();
			detailsLabel = new System.Windows.Forms.Label();
			titleLabel = new System.Windows.Forms.Label();
			sendingLabel = new System.Windows.Forms.Label();
			resultPanel.SuspendLayout();
			reportPanel.SuspendLayout();
			SuspendLayout();
			resultPanel.Controls.Add(copyButton);
			resultPanel.Controls.Add(resultTextBox);
			resultPanel.Controls.Add(resultCloseButton);
			resultPanel.Location = new System.Drawing.Point(-3, -2);
			resultPanel.Name = "panel2";
			resultPanel.Size = new System.Drawing.Size(478, 281);
			resultPanel.TabIndex = 0;
			resultPanel.Visible = false;
			copyButton.Location = new System.Drawing.Point(205, 249);
			copyButton.Name = "button4";
			copyButton.Size = new System.Drawing.Size(157, 26);
			copyButton.TabIndex = 1;
			copyButton.Text = "Copy error to clipboard";
			copyButton.UseVisualStyleBackColor = true;
			copyButton.Click += CopyButton_Click;
			resultTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			resultTextBox.Location = new System.Drawing.Point(7, 11);
			resultTextBox.Name = "richTextBox1";
			resultTextBox.Size = new System.Drawing.Size(464, 234);
			resultTextBox.TabIndex = 0;
			resultTextBox.Text = "";
			resultTextBox.LinkClicked += ResultTextBox_LinkClicked;
			resultCloseButton.Location = new System.Drawing.Point(369, 249);
			resultCloseButton.Name = "button3";
			resultCloseButton.Size = new System.Drawing.Size(102, 27);
			resultCloseButton.TabIndex = 2;
			resultCloseButton.Text = "Close";
			resultCloseButton.UseVisualStyleBackColor = true;
			resultCloseButton.Click += CloseButton_Click;
			reportPanel.Controls.Add(messageTextBox);
			reportPanel.Controls.Add(closeButton);
			reportPanel.Controls.Add(sendButton);
			reportPanel.Controls.Add(detailsTextBox);
			reportPanel.Controls.Add(detailsLabel);
			reportPanel.Controls.Add(titleLabel);
			reportPanel.Controls.Add(sendingLabel);
			reportPanel.Location = new System.Drawing.Point(-3, -2);
			reportPanel.Name = "panel1";
			reportPanel.Size = new System.Drawing.Size(478, 281);
			reportPanel.TabIndex = 8;
			messageTextBox.Location = new System.Drawing.Point(7, 35);
			messageTextBox.Name = "textBox2";
			messageTextBox.ReadOnly = true;
			messageTextBox.Size = new System.Drawing.Size(464, 20);
			messageTextBox.TabIndex = 1;
			closeButton.Location = new System.Drawing.Point(369, 249);
			closeButton.Name = "button2";
			closeButton.Size = new System.Drawing.Size(102, 27);
			closeButton.TabIndex = 6;
			closeButton.Text = "Close";
			closeButton.UseVisualStyleBackColor = true;
			closeButton.Click += CloseButton_Click;
			sendButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			sendButton.Location = new System.Drawing.Point(87, 247);
			sendButton.Name = "button1";
			sendButton.Size = new System.Drawing.Size(276, 30);
			sendButton.TabIndex = 5;
			sendButton.Text = "Send error ";
			sendButton.UseVisualStyleBackColor = true;
			sendButton.Click += SendButton_Click;
			detailsTextBox.Location = new System.Drawing.Point(7, 78);
			detailsTextBox.Multiline = true;
			detailsTextBox.Name = "textBox1";
			detailsTextBox.ReadOnly = true;
			detailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			detailsTextBox.Size = new System.Drawing.Size(465, 163);
			detailsTextBox.TabIndex = 3;
			detailsTextBox.WordWrap = false;
			detailsLabel.AutoSize = true;
			detailsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			detailsLabel.Location = new System.Drawing.Point(4, 57);
			detailsLabel.Name = "label2";
			detailsLabel.Size = new System.Drawing.Size(98, 20);
			detailsLabel.TabIndex = 2;
			detailsLabel.Text = "Error details:";
			titleLabel.AutoSize = true;
			titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			titleLabel.Location = new System.Drawing.Point(3, 12);
			titleLabel.Name = "label1";
			titleLabel.Size = new System.Drawing.Size(231, 20);
			titleLabel.TabIndex = 0;
			titleLabel.Text = "The software detected an error.";
			sendingLabel.AutoSize = true;
			sendingLabel.Location = new System.Drawing.Point(114, 96);
			sendingLabel.Name = "label3";
			sendingLabel.Size = new System.Drawing.Size(238, 13);
			sendingLabel.TabIndex = 4;
			sendingLabel.Text = "Sending error report to reports.example, please wait ...";
			AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(472, 277);
			Controls.Add(resultPanel);
			Controls.Add(reportPanel);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			Name = "FormBugReport";
			ShowInTaskbar = false;
			Text = "Error detected";
			resultPanel.ResumeLayout(false);
			reportPanel.ResumeLayout(false);
			reportPanel.PerformLayout();
			ResumeLayout(false);
		}
	}
}
