/*
 * Downloads one remote file version into a ".part" file while showing progress, then renames it to
 * its final name. When the caller gives no destination, it saves into a product temp folder and
 * opens the file with the shell. BeginDownload picks the target, subscribes to the downloader's
 * events, opens the stream and starts the download at offset 0. Progress events are marshalled to
 * the UI thread. Completion detaches the handlers, closes the stream, and then either moves or
 * deletes the ".part" file. Cancel and FormClosing both cancel the downloader.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;

namespace RemoteFileOpener
{
	internal class OpenRemoteForm : Form
    {
		/// <summary>
		/// Null until BeginDownload runs, which is why the cancel paths check it.
		/// </summary>
		private IDownloader downloader;

		private string targetPath;

		private FileStream fileStream;

		private bool openWhenDone;

		private FileVersion fileVersion;

        public OpenRemoteForm()
        {
            this.InitializeComponent();
			this.Text = Localization2.Localizer.GetInstance().Translate("OPEN");
			this.buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
        }

		public bool BeginDownload(IDownloader downloader, FileVersion version, string destinationPath = null)
		{
			this.fileVersion = version;
			// A missing destination means "open after download".
			this.openWhenDone = (destinationPath == null);
			this.downloader = downloader;
			this.labelOpening.Text = this.fileVersion.Name + " version: " + this.fileVersion.Date.ToLocalTime().ToString();
			if (destinationPath == null)
			{
				string path = Path.Combine(Path.GetTempPath(), AppInfo.GetProductName() + "Temp");
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				// Trailing separators are trimmed so the folder matches the form GetDirectoryName
				// returns.
				string fullFolder = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				string fileName = Path.GetFileName(this.fileVersion.Name);
				this.targetPath = Path.GetFullPath(Path.Combine(fullFolder, fileName));
				// GetFileName drops directory parts; a name like ".." or "" still resolves outside
				// the folder and is rejected here.
				if (!string.Equals(Path.GetDirectoryName(this.targetPath), fullFolder, StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						// BeginInvoke shows the message on the UI thread. Its exceptions, such as
						// when the window handle doesn't exist yet, are ignored.
						this.BeginInvoke(new MethodInvoker(delegate()
						{
							MessageBox.Show("Error opening file: invalid file name");
						}));
					}
					catch
					{
					}
					return false;
				}
			}
			else
			{
				this.targetPath = destinationPath;
			}
			this.downloader.DownloadProgressChanged += this.Downloader_DownloadProgressChanged;
			this.downloader.DownloadFileCompleted += this.Downloader_DownloadFileCompleted;
			bool result;
			try
			{
				if (File.Exists(this.targetPath + ".part"))
				{
					// The read-only flag is cleared first because File.Delete fails on read-only
					// files.
					new FileInfo(this.targetPath + ".part")
					{
						IsReadOnly = false
					};
					File.Delete(this.targetPath + ".part");
				}
				// FileShare.Read lets other readers open the partial file while it is written.
				this.fileStream = new FileStream(this.targetPath + ".part", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			}
			catch (Exception e)
			{
				try
				{
					this.BeginInvoke(new MethodInvoker(delegate()
					{
						MessageBox.Show("Error opening file: " + e.Message);
					}));
				}
				catch
				{
				}
				return false;
			}
			try
			{
				// An exception from StartDownload is reported as false.
				result = this.downloader.StartDownload(this.fileStream, 0L);
			}
			catch
			{
				result = false;
			}
			return result;
		}

		private void Downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// The handlers are detached first so no further events reach this form.
			this.downloader.DownloadProgressChanged -= this.Downloader_DownloadProgressChanged;
			this.downloader.DownloadFileCompleted -= this.Downloader_DownloadFileCompleted;
			try
			{
				// The stream is closed before File.Move, because its open handle would block the
				// rename.
				if (this.fileStream != null)
				{
					this.fileStream.Close();
				}
				this.fileStream = null;
			}
			catch
			{
			}
			if (e.Error == null && !e.Cancelled)
			{
				// File.Move fails when the destination exists, so an older copy is deleted first.
				// A target that can't be replaced (locked, no right) is told; the window still closes.
				try
				{
					if (File.Exists(this.targetPath))
					{
						File.Delete(this.targetPath);
					}
					File.Move(this.targetPath + ".part", this.targetPath);
					if (this.openWhenDone)
					{
						FileShell.ShellIntegration.GetInstance().OpenFile(this.targetPath);
					}
				}
				catch (Exception ex)
				{
					try
					{
						this.BeginInvoke(new MethodInvoker(delegate()
						{
							MessageBox.Show("Error opening file: " + ex.Message);
						}));
					}
					catch
					{
					}
				}
			}
			else
			{
				try
				{
					File.Delete(this.targetPath + ".part");
				}
				catch
				{
				}
			}
			// After a cancel, the window is already closing from the cancel path.
			if (!e.Cancelled)
			{
				try
				{
					this.BeginInvoke(new MethodInvoker(delegate()
					{
						this.Close();
					}));
				}
				catch
				{
				}
			}
		}

		private void Downloader_DownloadProgressChanged(object sender, TransferProgressChangedEventArgs e)
		{
			try
			{
				// When called from another thread, the same method is re-run on the UI thread
				// through Invoke.
				if (this.InvokeRequired)
				{
					this.Invoke(new MethodInvoker(delegate()
					{
						this.Downloader_DownloadProgressChanged(sender, e);
					}));
				}
				else
				{
					int percent = 0;
					// The event's percentage is used when the total is known; otherwise it is
					// computed from the version size. For example, 512 of 2048 bytes gives 25.
					// When neither is known, the bar shows 0.
					if (e.TotalBytesToTransfer > 0L)
					{
						percent = e.ProgressPercentage;
					}
					else if (this.fileVersion.Size > 0L)
					{
						percent = (int)(e.BytesTransferred * 100L / this.fileVersion.Size);
					}
					this.progressBar1.Value = percent;
					this.labelProgress.Text = AppInfo.FormatProgress(e.BytesTransferred, (e.TotalBytesToTransfer > 0L) ? e.TotalBytesToTransfer : this.fileVersion.Size);
				}
			}
			catch
			{
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (this.downloader != null)
			{
				this.downloader.Cancel();
			}
			base.Close();
		}

		private void FormOpenRemote_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing by any route cancels the transfer and detaches the handlers.
			if (this.downloader != null)
			{
				this.downloader.Cancel();
				this.downloader.DownloadProgressChanged -= this.Downloader_DownloadProgressChanged;
				this.downloader.DownloadFileCompleted -= this.Downloader_DownloadFileCompleted;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Resources2.FormResources));
			this.labelOpening = new Label();
			this.progressBar1 = new ProgressBar();
			this.labelProgress = new Label();
			this.buttonCancel = new Button();
			base.SuspendLayout();
			this.labelOpening.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.labelOpening.Location = new Point(12, 9);
			this.labelOpening.Name = "labelOpening";
			this.labelOpening.Size = new Size(366, 28);
			this.labelOpening.TabIndex = 0;
			this.labelOpening.Text = "Opening ";
			this.progressBar1.Location = new Point(12, 40);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(366, 19);
			this.progressBar1.TabIndex = 1;
			this.labelProgress.AutoSize = true;
			this.labelProgress.Location = new Point(12, 62);
			this.labelProgress.Name = "labelProgress";
			this.labelProgress.Size = new Size(21, 13);
			this.labelProgress.TabIndex = 2;
			this.labelProgress.Text = "0%";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(303, 76);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += this.buttonCancel_Click;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = this.buttonCancel;
			base.ClientSize = new Size(390, 107);
			base.Controls.Add(this.buttonCancel);
			base.Controls.Add(this.labelProgress);
			base.Controls.Add(this.progressBar1);
			base.Controls.Add(this.labelOpening);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Icon = ((Icon)resources.GetObject("$this.Icon"));
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormOpenRemote";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Opening file";
			base.FormClosing += this.FormOpenRemote_FormClosing;
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private Label labelOpening;

		private ProgressBar progressBar1;

		private Label labelProgress;

		private Button buttonCancel;

		private IContainer components;
	}
}
