/*
 * Shows an error report dialog: CallSpecification fills it with three pieces of error text and a
 * message, and the Send button posts them as form fields to a fixed bug-report endpoint, then
 * switches to a second panel that shows the server's reply. The constructor builds two panels of
 * the same size and position, and only their visibility decides which one is seen: the report
 * panel starts visible and the result panel hidden. The values that are sent come from fields set
 * by CallSpecification, so it must run before Send is clicked. Failures in the upload, the
 * clipboard copy, link opening and caption translation are caught and ignored, so the dialog stays
 * usable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Properties;

namespace AirExplorer.Expressions
{
	/// <summary>
	///   Summary description for FormBugReport.
	/// </summary>
	internal class CallbackBaseExpression : Form
	{
		/// <summary>
		/// Third CallSpecification argument; it is sent as the "inner" form field.
		/// </summary>
		private string m_InterpreterRequest;

		/// <summary>
		/// Second CallSpecification argument; it is sent as the "data" form field.
		/// </summary>
		private string m_CandidateRequest;

		/// <summary>
		/// First CallSpecification argument; it is sent as the "exception" form field.
		/// </summary>
		private string classRequest;

		/// <summary>
		/// Released in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer _ValueRequest;

		/// <summary>
		/// Result panel: hidden until Send is clicked, then holds the reply box, the Copy button
		/// and a Close button.
		/// </summary>
		private Panel m_WrapperRequest;

		private Button m_DefinitionRequest;

		/// <summary>
		/// Reply box; clicks on links in it go to NewSpecification.
		/// </summary>
		private RichTextBox roleRequest;

		private Button _RecordRequest;

		/// <summary>
		/// Report panel holding the details, the message box, Send, Close and the sending notice;
		/// InitSpecification hides it.
		/// </summary>
		private Panel bridgeRequest;

		/// <summary>
		/// Read-only one-line box holding the fourth CallSpecification argument; its text at send
		/// time becomes the "exceptionmsg" field.
		/// </summary>
		private TextBox ruleRequest;

		private Button m_InterceptorRequest;

		private Button parameterRequest;

		/// <summary>
		/// Read-only multi-line details: the three arguments on separate lines plus an OS version
		/// line, and the exact text that Copy puts on the clipboard.
		/// </summary>
		private TextBox registryRequest;

		private Label m_WatcherRequest;

		private Label _InstanceRequest;

		private Label _DatabaseRequest;

		public CallbackBaseExpression()
		{
			DefineSpecification();
			// The controls must exist before their captions can be translated, so
			// DefineSpecification runs first.
			RegisterSpecification();
		}

		/// <summary>
		/// Stores the arguments for sending and displays them; for example ("A", "B", "C", "msg")
		/// shows A, B and C on three lines followed by an OS version line, with "msg" in the
		/// one-line box. A second call replaces all of it, because the details text is assigned
		/// rather than appended first.
		/// </summary>
		public void CallSpecification(string last, string connection, string util, string map2)
		{
			registryRequest.Text = last + "\r\n" + connection + "\r\n" + util;
			m_InterpreterRequest = util;
			m_CandidateRequest = connection;
			classRequest = last;
			ruleRequest.Text = map2;
			TextBox textBox = registryRequest;
			// The OS version line is added only to the displayed details; PrintSpecification sends
			// the OS version separately as "OSversion".
			textBox.Text = textBox.Text + "\r\nOS version: " + Environment.OSVersion;
		}

		/// <summary>
		/// Click handler shared by both Close buttons.
		/// </summary>
		private void IncludeSpecification(object key, EventArgs cfg)
		{
			Close();
		}

		/// <summary>
		/// Posts the report synchronously and returns the server's reply decoded as UTF-8, or an
		/// empty string if anything throws, so a caller cannot tell a failed upload from an empty
		/// reply. The version field joins two FacadeIdentifier values with a space.
		/// </summary>
		private static string PrintSpecification(string def, string map, string state, string exceptionMessage)
		{
			try
			{
				string text = "https://www.bugreports.example/bugReport/sendbug.php";
				System.Net.WebClient webClient = new System.Net.WebClient();
				System.Collections.Specialized.NameValueCollection nameValueCollection = new System.Collections.Specialized.NameValueCollection();
				nameValueCollection.Add("version", FacadeIdentifier.CreateStub() + " " + FacadeIdentifier.VerifyStub());
				nameValueCollection.Add("exception", def);
				nameValueCollection.Add("data", map);
				nameValueCollection.Add("inner", state);
				nameValueCollection.Add("exceptionmsg", exceptionMessage);
				nameValueCollection.Add("OSversion", Environment.OSVersion.ToString());
				// The language setting is optional: if reading it fails, only the "lang" field is
				// left out and the report is still sent.
				try
				{
					string language = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("Language");
					nameValueCollection.Add("lang", language);
				}
				catch
				{
				}
				// UploadValues sends the fields form-encoded in a POST and blocks until the
				// response body has arrived.
				byte[] bytes = webClient.UploadValues(text, "POST", nameValueCollection);
				string @string = System.Text.Encoding.UTF8.GetString(bytes);
				if (@string != null)
				{
					return @string;
				}
			}
			catch
			{
			}
			return "";
		}

		/// <summary>
		/// Send click handler. The upload runs on the UI thread, so the dialog does not respond
		/// until it returns. Afterwards the result panel takes the report panel's place; an empty
		/// reply, which includes every failure, shows a thank-you text, and any other reply is
		/// shown as is.
		/// </summary>
		private void InitSpecification(object task, EventArgs caller)
		{
			bridgeRequest.Visible = false;
			_DatabaseRequest.Visible = true;
			// The message comes from the read-only box rather than from a stored field.
			string data = PrintSpecification(classRequest, m_CandidateRequest, m_InterpreterRequest, ruleRequest.Text);
			m_WrapperRequest.Visible = true;
			if (data.Length == 0)
			{
				roleRequest.Text = "Thanks for reporting the error";
			}
			else
			{
				roleRequest.Text = data;
			}
		}

		/// <summary>
		/// Opens a link clicked in the reply with the system's default handler; if starting it
		/// throws, the click does nothing.
		/// </summary>
		private void NewSpecification(object instance, LinkClickedEventArgs selection)
		{
			try
			{
				System.Diagnostics.Process.Start(selection.LinkText);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Replaces the designer's English captions with translations for the given keys. If a
		/// lookup throws, the captions already set keep their translations and the rest keep their
		/// English defaults. Both Close buttons use the CLOSE key.
		/// </summary>
		private void RegisterSpecification()
		{
			try
			{
				_InstanceRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("ERRDETECTED");
				m_WatcherRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("ERRDETAILS");
				parameterRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("ERRSEND");
				m_InterceptorRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("CLOSE");
				_RecordRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("CLOSE");
				m_DefinitionRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("ERRCOPY");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Copy handler: puts the details text, including the OS version line, on the clipboard;
		/// errors such as the clipboard being in use by another process are ignored.
		/// </summary>
		private void SelectSpecification(object last, EventArgs selection)
		{
			try
			{
				Clipboard.SetDataObject(registryRequest.Text);
			}
			catch
			{
			}
		}

		protected override void Dispose(bool acceptkey)
		{
			if (acceptkey && _ValueRequest != null)
			{
				_ValueRequest.Dispose();
			}
			base.Dispose(acceptkey);
		}

		/// <summary>
		/// Builds both panels and their controls. The result panel is added to the form before the
		/// report panel, and both cover the same area, so the visibility switch in
		/// InitSpecification decides which one shows. Each panel has its own Close button at the
		/// same spot, and both are wired to IncludeSpecification.
		/// </summary>
		private void DefineSpecification()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(CallbackBaseExpression));
			m_WrapperRequest = new Panel();
			m_DefinitionRequest = new Button();
			roleRequest = new RichTextBox();
			_RecordRequest = new Button();
			bridgeRequest = new Panel();
			ruleRequest = new TextBox();
			m_InterceptorRequest = new Button();
			parameterRequest = new Button();
			registryRequest = new TextBox();
			m_WatcherRequest = new Label();
			_InstanceRequest = new Label();
			_DatabaseRequest = new Label();
			m_WrapperRequest.SuspendLayout();
			bridgeRequest.SuspendLayout();
			SuspendLayout();
			m_WrapperRequest.Controls.Add(m_DefinitionRequest);
			m_WrapperRequest.Controls.Add(roleRequest);
			m_WrapperRequest.Controls.Add(_RecordRequest);
			m_WrapperRequest.Location = new System.Drawing.Point(-3, -2);
			m_WrapperRequest.Name = "panel2";
			m_WrapperRequest.Size = new System.Drawing.Size(478, 281);
			m_WrapperRequest.TabIndex = 0;
			// Starts hidden so that the report panel is what the user sees first.
			m_WrapperRequest.Visible = false;
			m_DefinitionRequest.Location = new System.Drawing.Point(205, 249);
			m_DefinitionRequest.Name = "button4";
			m_DefinitionRequest.Size = new System.Drawing.Size(157, 26);
			m_DefinitionRequest.TabIndex = 1;
			m_DefinitionRequest.Text = "Copy error to clipboard";
			m_DefinitionRequest.UseVisualStyleBackColor = true;
			m_DefinitionRequest.Click += SelectSpecification;
			roleRequest.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			roleRequest.Location = new System.Drawing.Point(7, 11);
			roleRequest.Name = "richTextBox1";
			roleRequest.Size = new System.Drawing.Size(464, 234);
			roleRequest.TabIndex = 0;
			roleRequest.Text = "";
			roleRequest.LinkClicked += NewSpecification;
			_RecordRequest.Location = new System.Drawing.Point(369, 249);
			_RecordRequest.Name = "button3";
			_RecordRequest.Size = new System.Drawing.Size(102, 27);
			_RecordRequest.TabIndex = 2;
			_RecordRequest.Text = "Close";
			_RecordRequest.UseVisualStyleBackColor = true;
			_RecordRequest.Click += IncludeSpecification;
			bridgeRequest.Controls.Add(ruleRequest);
			bridgeRequest.Controls.Add(m_InterceptorRequest);
			bridgeRequest.Controls.Add(parameterRequest);
			bridgeRequest.Controls.Add(registryRequest);
			bridgeRequest.Controls.Add(m_WatcherRequest);
			bridgeRequest.Controls.Add(_InstanceRequest);
			bridgeRequest.Controls.Add(_DatabaseRequest);
			bridgeRequest.Location = new System.Drawing.Point(-3, -2);
			bridgeRequest.Name = "panel1";
			bridgeRequest.Size = new System.Drawing.Size(478, 281);
			bridgeRequest.TabIndex = 8;
			ruleRequest.Location = new System.Drawing.Point(7, 35);
			ruleRequest.Name = "textBox2";
			ruleRequest.ReadOnly = true;
			ruleRequest.Size = new System.Drawing.Size(464, 20);
			ruleRequest.TabIndex = 1;
			m_InterceptorRequest.Location = new System.Drawing.Point(369, 249);
			m_InterceptorRequest.Name = "button2";
			m_InterceptorRequest.Size = new System.Drawing.Size(102, 27);
			m_InterceptorRequest.TabIndex = 6;
			m_InterceptorRequest.Text = "Close";
			m_InterceptorRequest.UseVisualStyleBackColor = true;
			m_InterceptorRequest.Click += IncludeSpecification;
			parameterRequest.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			parameterRequest.Location = new System.Drawing.Point(87, 247);
			parameterRequest.Name = "button1";
			parameterRequest.Size = new System.Drawing.Size(276, 30);
			parameterRequest.TabIndex = 5;
			parameterRequest.Text = "Send error ";
			parameterRequest.UseVisualStyleBackColor = true;
			parameterRequest.Click += InitSpecification;
			registryRequest.Location = new System.Drawing.Point(7, 78);
			registryRequest.Multiline = true;
			registryRequest.Name = "textBox1";
			registryRequest.ReadOnly = true;
			registryRequest.ScrollBars = ScrollBars.Both;
			registryRequest.Size = new System.Drawing.Size(465, 163);
			registryRequest.TabIndex = 3;
			registryRequest.WordWrap = false;
			m_WatcherRequest.AutoSize = true;
			m_WatcherRequest.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			m_WatcherRequest.Location = new System.Drawing.Point(4, 57);
			m_WatcherRequest.Name = "label2";
			m_WatcherRequest.Size = new System.Drawing.Size(98, 20);
			m_WatcherRequest.TabIndex = 2;
			m_WatcherRequest.Text = "Error details:";
			_InstanceRequest.AutoSize = true;
			_InstanceRequest.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			_InstanceRequest.Location = new System.Drawing.Point(3, 12);
			_InstanceRequest.Name = "label1";
			_InstanceRequest.Size = new System.Drawing.Size(231, 20);
			_InstanceRequest.TabIndex = 0;
			_InstanceRequest.Text = "The software detected an error.";
			_DatabaseRequest.AutoSize = true;
			_DatabaseRequest.Location = new System.Drawing.Point(114, 96);
			_DatabaseRequest.Name = "label3";
			_DatabaseRequest.Size = new System.Drawing.Size(238, 13);
			_DatabaseRequest.TabIndex = 4;
			_DatabaseRequest.Text = "Sending error report to lanlara.com, please wait ...";
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(472, 277);
			base.Controls.Add(m_WrapperRequest);
			base.Controls.Add(bridgeRequest);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			// The window icon is read from this form's resources through the resource manager.
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "FormBugReport";
			base.ShowInTaskbar = false;
			Text = "Error detected";
			m_WrapperRequest.ResumeLayout(false);
			bridgeRequest.ResumeLayout(false);
			bridgeRequest.PerformLayout();
			ResumeLayout(false);
		}
    }
}
