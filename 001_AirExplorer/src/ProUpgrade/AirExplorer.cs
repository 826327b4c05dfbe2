/*
 * Shows a fixed dialog saying a feature needs the Pro version, with a button that opens an upgrade
 * link. The file also holds a command-line upload routine that sends a local file, folder or
 * wildcard match to a cloud folder. That routine validates its arguments, finds or creates the
 * destination folder, subscribes a per-item callback to the provider, then queues one upload call
 * per source item. The callback records outcomes in a shared state object, which Execute folds
 * into Success, PartialSuccess or Error.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;

namespace ProUpgrade
{
	internal class ProRequiredForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private Label labelPro;

		private PictureBox pictureBox1;

		private Button button1;

		public ProRequiredForm()
		{
			InitializeComponent();
			// The designer's English captions are replaced with localized strings, so this must
			// follow InitializeComponent, which creates the controls.
			this.Text = Localizer.ArXNlymMdQ().c2iNUiOxM2("PROREQUIRED");
			this.labelPro.Text = Localizer.ArXNlymMdQ().c2iNUiOxM2("ONLYPRO");
			this.button1.Text = Localizer.ArXNlymMdQ().c2iNUiOxM2("PROUPGRADE");
		}

		/// <summary>
		/// Overwrites the localized default message, so a caller can show a more specific reason
		/// after construction.
		/// </summary>
		public void SetMessage(string message)
		{
			this.labelPro.Text = message;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			try
			{
				// Any exception from starting the link is caught and discarded, so a failed launch
				// leaves the dialog open with no message.
				Process.Start(AppLinks.aZdDeLruLk());
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			// components is non-null only when the designer added container-owned components; the
			// controls themselves are disposed through the Controls collection by the base class.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProUpgrade.ProRequiredForm));
			this.labelPro = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.button1 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
			base.SuspendLayout();
			this.labelPro.Location = new System.Drawing.Point(50, 12);
			this.labelPro.Name = "labelPro";
			this.labelPro.Size = new System.Drawing.Size(315, 32);
			this.labelPro.TabIndex = 0;
			this.labelPro.Text = "This feature is only available for the Pro version.";
			this.pictureBox1.Image = CloudClient.Properties.Resources.wAPFGjetfe();
			this.pictureBox1.Location = new System.Drawing.Point(12, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			this.button1.Location = new System.Drawing.Point(53, 61);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(241, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "Upgrade to Pro Version";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(button1_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(377, 98);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.labelPro);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormPro";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Pro versionrequired";
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
			base.ResumeLayout(false);
		}
	}
}
namespace CloudUpload
{
	internal class UploadCommand
	{
		public static string Description;

		public static string CommandName;

		/// <summary>
		/// Usage text is printed when source, cloudName or destination is null or empty, and the
		/// result then stays Success.
		/// </summary>
		public static UploadResult Execute(string source, string cloudName, string destination, string overwriteOption)
		{
			UploadState state = new UploadState();
			state.result = UploadResult.Success;
			state.anysuccess = false;
			if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(cloudName) && !string.IsNullOrEmpty(destination))
			{
				UploadContext context = new UploadContext();
				context.State = state;
				// An unknown cloud name returns Error at once, before any path check.
				CloudProvider provider = CommandConsole.rjU6JhS3t4c(cloudName);
				if (provider == null)
				{
					return UploadResult.Error;
				}
				// A source without * or ? must be an existing file or directory; a wildcard source
				// only needs its parent folder to exist.
				if (!source.Contains("*") && !source.Contains("?"))
				{
					if (!System.IO.File.Exists(source) && !System.IO.Directory.Exists(source))
					{
						CommandConsole.sbW6JOxVsvE("Source path not found {0}", source);
						return UploadResult.Error;
					}
				}
				else
				{
					// A wildcard source with no backslash is matched in the current folder.
					if (source.LastIndexOf("\\") < 0)
						source = ".\\" + source;
					// For "docs\*.txt" the folder is "docs"; for "*.txt" the prefix added above
					// makes it ".\*.txt", giving folder ".".
					string sourceFolder = source.Substring(0, source.LastIndexOf("\\"));
					if (!System.IO.Directory.Exists(sourceFolder))
					{
						CommandConsole.sbW6JOxVsvE("Source path not found {0}", source);
						return UploadResult.Error;
					}
				}
				context.oSignalEvent = new System.Threading.ManualResetEvent(false);
				// The destination is looked up first and only created through vgTnjUTx2p when the
				// lookup gives null.
				CloudClient.Model.ICloudFolder cloudFolder = (CloudClient.Model.ICloudFolder)(object)provider.wdenMfqRiW(destination);
				if (cloudFolder == null)
				{
					cloudFolder = provider.vgTnjUTx2p(destination);
				}
				if (cloudFolder == null)
				{
					CommandConsole.sbW6JOxVsvE("Could not find or create the destination folder {0}", destination);
					return UploadResult.Error;
				}
				// The handler is attached before any upload call, so results from every queued
				// item reach the shared state.
				provider.feOnoegwAO += context.OnItemUploaded;
				PluginHost.V7H7Dj5thk().Ak57Oo42op();
				if (!source.Contains("*") && !source.Contains("?"))
				{
					CloudItemState id = CommandConsole.YQp6JBK8ls3(overwriteOption);
					provider.c24nHs3dB7(new string[1]
					{
						source
					}, cloudFolder, false, false, false, id);
				}
				else
				{
					string sourceFolder2 = source.Substring(0, source.LastIndexOf("\\"));
					// The pattern is the text after the last backslash, e.g. "*.txt". Only the top
					// level of the folder is searched, files first and then directories, and each
					// match is queued as its own upload.
					string searchPattern2 = source.Substring(source.LastIndexOf("\\") + 1);
					string[] files = System.IO.Directory.GetFiles(sourceFolder2, searchPattern2, System.IO.SearchOption.TopDirectoryOnly);
					string[] directories = System.IO.Directory.GetDirectories(sourceFolder2, searchPattern2, System.IO.SearchOption.TopDirectoryOnly);
					string[] array = files;
					foreach (string path in array)
					{
						CloudItemState id2 = CommandConsole.YQp6JBK8ls3(overwriteOption);
						provider.c24nHs3dB7(new string[1]
						{
							path
						}, cloudFolder, false, false, false, id2);
					}
					array = directories;
					foreach (string path2 in array)
					{
						CloudItemState id3 = CommandConsole.YQp6JBK8ls3(overwriteOption);
						provider.c24nHs3dB7(new string[1]
						{
							path2
						}, cloudFolder, false, false, false, id3);
					}
				}
				CommandConsole.meW6Je4cNgH();
				PluginHost.V7H7Dj5thk().Xnm7bryItH(false);
			}
			else
			{
				CommandConsole.hwd6Jbfecvt(Description, false);
				CommandConsole.hwd6Jbfecvt(CommandConsole.NhL6JMe9mjR + " upload source cloud destination [/O | /R | /S]", false);
				CommandConsole.hwd6Jbfecvt("\tsource\tPath to a local file or folder", false);
				CommandConsole.hwd6Jbfecvt("\tcloud\tTarget " + CommandConsole.a2G6J2vBWEt, false);
				CommandConsole.hwd6Jbfecvt("\tdestination\tPath to the destination folder in the target cloud, if the path is not found it will be created", false);
				CommandConsole.hwd6Jbfecvt("\t/O\t overwrite if the file exists, default", false);
				CommandConsole.hwd6Jbfecvt("\t/R\t rename if the file exists", false);
				CommandConsole.hwd6Jbfecvt("\t/S\t skip if the file exists", false);
			}
			// A failed item sets Error; if another item succeeded, the run is reported as
			// PartialSuccess. For example, two uploaded and one failed gives PartialSuccess. A
			// skipped item changes neither field.
			if (state.anysuccess && state.result == UploadResult.Error)
			{
				state.result = UploadResult.PartialSuccess;
			}
			return state.result;
		}

		static UploadCommand()
		{
			Description = "Uploads a file or a folder to a cloud server.";
			CommandName = "upload";
		}

		/// <summary>
		/// Failed, Completed and Skipped count as finished; any other state keeps the signal from
		/// being set.
		/// </summary>
		private static bool IsTaskFinished(TaskItem task)
		{
			return task.State == TaskStatus.Failed || task.State == TaskStatus.Completed || task.State == TaskStatus.Skipped;
		}

		private sealed class UploadState
		{
			public bool anysuccess;

			public UploadResult result;
		}

		private sealed class UploadContext
		{
			public System.Threading.ManualResetEvent oSignalEvent;

			public UploadState State;

			/// <summary>
			/// tag must be an object array holding the file name in slot 0 and a TaskStatus in slot
			/// 1; a failure with Skipped status is logged as an existing file, not an error.
			/// </summary>
			internal void OnItemUploaded(CloudClient.Model.ICloudItem item, bool success, object tag)
			{
				object[] values = (object[])tag;
				string fileName = values[0] as string;
				if (success)
				{
					State.anysuccess = true;
					CommandConsole.sbW6JOxVsvE("{0} uploaded successfully", fileName);
				}
				else if ((TaskStatus)values[1] == TaskStatus.Skipped)
				{
					CommandConsole.sbW6JOxVsvE("File already exists, ignoring upload {0} to {1}", fileName, item.FullPath);
				}
				else
				{
					CommandConsole.sbW6JOxVsvE("Error uploading {0}", fileName);
					State.result = UploadResult.Error;
				}
				// Checked after every callback, so the event is set only once each task in the
				// host's list has finished.
				if (PluginHost.V7H7Dj5thk().Tasks.CwBlMKkS8J().All(IsTaskFinished))
				{
					oSignalEvent.Set();
				}
			}
		}
	}
}
namespace TaskScheduling
{
	/// <summary>
	/// Holds an Interval count and the DaysOfTheWeek flags for a weekly schedule.
	/// </summary>
	internal struct WeeklyRecurrence
	{
		public ushort Interval;

		public DaysOfTheWeek Days;
	}
}
namespace FilterContracts
{
	/// <summary>
	/// Exposes include and exclude predicates over FileEntry and a PathMode through get/set method
	/// pairs instead of properties.
	/// </summary>
	internal interface IFilterSet
	{
		Predicate<FileEntry> GetIncludeFilter();

		void SetIncludeFilter(Predicate<FileEntry> value);

		Predicate<FileEntry> GetExcludeFilter();

		void SetExcludeFilter(Predicate<FileEntry> value);

		PathMode GetMode();

		void SetMode(PathMode mode);
	}
}
namespace FolderCallbacks
{
	/// <summary>
	/// Carries the folder, the caller's tag and a success flag when a folder operation ends.
	/// </summary>
	internal delegate void FolderCompletedHandler(CloudClient.Model.ICloudFolder folder, object tag, bool success);
}
namespace VoidCallbacks
{
	internal delegate void VoidHandler();
}
