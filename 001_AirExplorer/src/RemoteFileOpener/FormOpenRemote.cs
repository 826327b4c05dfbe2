/*
 * Downloads one cloud file into a product-specific folder under the system temp path, shows its
 * progress, and then opens the local copy. Open subscribes this form to the task's ProgressChanged
 * and Completed events and starts the task. OnProgress moves each update to the UI thread.
 * OnCompleted unsubscribes both handlers, opens the file and closes the form. Cancelling or
 * closing the form cancels the task and removes the same handlers.
 */
using CloudClient.Model;
using AirExplorer.Core;
using CloudClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RemoteFileOpener
{
	internal class FormOpenRemote : Form
	{
		private DownloadFileTask downloadTask;
		private string tempFolder;
		private IContainer components;
		private Label labelOpening;
		private ProgressBar progressBar;
		private Label labelProgress;
		private Button buttonCancel;
		public FormOpenRemote()
		{
			InitializeComponent();
			base.Text = Localization2.Localizer.GetInstance().Translate("OPEN");
			buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
		}
		public bool Open(ICloudFile file)
		{
			labelOpening.Text = file.Name;
			// The folder is the temp path plus the product name plus "Temp": a product named "Foo"
			// gives <temp>\FooTemp. Files with the same name therefore map to the same
			// destination.
			tempFolder = Path.Combine(Path.GetTempPath(), AppInfo.GetProductName() + "Temp");
			DownloadJob queue = new DownloadJob(tempFolder, new List<ICloudItem>(), TransferMode.Normal);
			Directory.CreateDirectory(tempFolder);
			downloadTask = new DownloadFileTask(file, tempFolder, queue, null, false) { Destination = Path.Combine(tempFolder, file.Name) };
			downloadTask.ProgressChanged += OnProgress;
			downloadTask.Completed += OnCompleted;
			try
			{
				// A copy left at the destination is cleared of its read-only flag and deleted
				// first, because File.Delete throws on a read-only file. If that step fails, Open
				// returns false and the download never starts.
				if (File.Exists(downloadTask.Destination))
				{
					FileInfo fileInfo = new FileInfo(downloadTask.Destination);
					fileInfo.IsReadOnly = false;
					File.Delete(downloadTask.Destination);
				}
			}
			catch (Exception ex)
			{
				try
				{
					// BeginInvoke only queues the message, so Open returns false at once rather
					// than waiting for the user.
					BeginInvoke(new MethodInvoker(delegate
					{
						MessageBox.Show("Error opening file: " + ex.Message);
					}));
				}
				catch
				{
				}
				return false;
			}
			downloadTask.Start();
			return true;
		}
		private void OnCompleted(CloudTask task)
		{
			downloadTask.ProgressChanged -= OnProgress;
			downloadTask.Completed -= OnCompleted;
			string error = null;
			if (task.State == TaskState.Completed)
			{
				string path = task.Destination;
				// Strips the marker suffix from the downloaded name, so "a.txt.cloudencoded"
				// becomes "a.txt" before it is opened.
				if (path.EndsWith(".cloudencoded"))
				{
					path = task.Destination.Replace(".cloudencoded", "");
				}
				// A program that can't be started is told to the user as the window closes (this runs on the download's thread).
				try
				{
					AirExplorer.TempOpenFileManager.GetInstance().OpenFile(path);
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
			}
			// Cancelled tasks are skipped because cancellation comes from the Cancel button or
			// from FormClosing, both of which already close the form.
			if (task.State != TaskState.Cancelled)
			{
				try
				{
					BeginInvoke(new MethodInvoker(delegate
					{
						// Closing first means any error box appears after the progress window has
						// gone.
						Close();
						if (error != null)
						{
							MessageBox.Show("Error opening file: " + error);
						}
					}));
				}
				catch
				{
				}
			}
		}
		private void OnProgress(CloudTask task)
		{
			try
			{
				// Calls itself again on the UI thread through synchronous Invoke, so the download
				// thread waits until the controls are updated.
				if (base.InvokeRequired)
				{
					Invoke(new MethodInvoker(delegate
					{
						OnProgress(task);
					}));
					return;
				}
				// The bar keeps its default 0–100 range, so Progress is treated as a percentage. A
				// value outside that range throws, and the catch skips that update.
				progressBar.Value = task.Progress;
				labelProgress.Text = AppInfo.FormatProgress(task.Transferred, task.Size);
			}
			catch
			{
			}
		}
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (downloadTask != null)
			{
				downloadTask.Cancel();
				downloadTask.ProgressChanged -= OnProgress;
				downloadTask.Completed -= OnCompleted;
			}
			Close();
		}
		/// <summary>
		/// Handles closes that do not come through the Cancel button, such as the title-bar close,
		/// and Close calls made from OnCompleted.
		/// </summary>
		private void FormOpenRemote_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (downloadTask != null)
			{
				downloadTask.Cancel();
				downloadTask.ProgressChanged -= OnProgress;
				downloadTask.Completed -= OnCompleted;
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
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormOpenRemote));
			labelOpening = new Label();
			progressBar = new ProgressBar();
			labelProgress = new Label();
			buttonCancel = new Button();
			SuspendLayout();
			labelOpening.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			labelOpening.Location = new Point(12, 9);
			labelOpening.Name = "labelOpening";
			labelOpening.Size = new Size(366, 28);
			labelOpening.TabIndex = 0;
			labelOpening.Text = "Opening ";
			progressBar.Location = new Point(12, 40);
			progressBar.Name = "progressBar1";
			progressBar.Size = new Size(366, 19);
			progressBar.TabIndex = 1;
			labelProgress.AutoSize = true;
			labelProgress.Location = new Point(12, 62);
			labelProgress.Name = "labelProgress";
			labelProgress.Size = new Size(21, 13);
			labelProgress.TabIndex = 2;
			labelProgress.Text = "0%";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(303, 76);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(75, 23);
			buttonCancel.TabIndex = 3;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += buttonCancel_Click;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = buttonCancel;
			base.ClientSize = new Size(390, 107);
			base.Controls.Add(buttonCancel);
			base.Controls.Add(labelProgress);
			base.Controls.Add(progressBar);
			base.Controls.Add(labelOpening);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormOpenRemote";
			base.StartPosition = FormStartPosition.CenterParent;
			Text = "Opening file";
			base.FormClosing += FormOpenRemote_FormClosing;
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
