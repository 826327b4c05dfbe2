/*
 * Offers one virtual file to the shell during a drag and learns which folder it was dropped into.
 * CreateTempFilePath picks the random .tmp name used by both the descriptor and the watchers, so
 * it must run before the drag. When the contents are requested, watchers on every logical drive
 * wait for that name to be created. The first file created with that name is deleted, and
 * DirectoryReleased reports its folder. "Performed DropEffect" or the finalizer stops the
 * watchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace DragDrop
{
	internal class VirtualFileDataObject : System.Windows.Forms.DataObject
	{
		private string fileName;

		private string tempFilePath;

		private List<System.IO.FileSystemWatcher> watchers;

		public event gWxOVINQkIv91ubvBWM.DirectoryReadyHandler DirectoryReleased;

		private	void StartWatching()
		{
			StopWatching();

			watchers = new List<System.IO.FileSystemWatcher>();

			// Drives that are missing or refuse a watcher are skipped without error.
			foreach (string drive in Directory.GetLogicalDrives())
			{
				if (Directory.Exists(drive))
				{
					try
					{
						System.IO.FileSystemWatcher watcher = new System.IO.FileSystemWatcher();
						watcher.Filter = fileName;
						watcher.NotifyFilter = System.IO.NotifyFilters.FileName;
						watcher.Created += new System.IO.FileSystemEventHandler(OnFileCreated);
						// Subdirectories are included because the file may be created in any
						// folder on the drive.
						watcher.IncludeSubdirectories = true;
						watcher.Path = drive;
						watcher.EnableRaisingEvents = true;

						watchers.Add(watcher);
					}
					catch
					{
					}
				}
			}
		}

		~VirtualFileDataObject()
		{
			StopWatching();
		}

		private void StopWatching()
		{
			lock (this)
			{
				if (watchers != null)
				{
					foreach (System.IO.FileSystemWatcher watcher in watchers)
					{
						watcher.Dispose();
					}

					watchers.Clear();
					watchers = null;
				}
			}
		}

		public	string CreateTempFilePath()
		{
			string tempPath = Path.GetTempPath();
			// A fresh GUID name on each call makes it unlikely that the watchers' filter matches
			// any other file.
			fileName = Guid.NewGuid().ToString() + ".tmp";

			tempFilePath = Path.Combine(tempPath, fileName);

			return tempFilePath;
		}

		public override	object GetData(string format, bool autoConvert)
		{
			if (string.Compare(format, "FileGroupDescriptorW", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				// The descriptor and contents are built on request and replace any earlier data
				// for that format.
				SetData("FileGroupDescriptorW", CreateFileGroupDescriptor());
			}
			else if (string.Compare(format, "FileContents", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				SetData("FileContents", CreateFileContents());
				// Watching begins only once the contents have been requested.
				StartWatching();
			}
			else if (string.Compare(format, "Performed DropEffect", System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				StopWatching();
			}

			return base.GetData(format, autoConvert);
		}

		private	MemoryStream CreateFileGroupDescriptor()
		{
			MemoryStream memoryStream = new MemoryStream();

			// FILEGROUPDESCRIPTORW layout: a 4-byte item count of 1, followed by one descriptor
			// structure.
			memoryStream.Write(BitConverter.GetBytes(1), 0, 4);

			FileDescriptor fileDescriptor = new FileDescriptor();
			fileDescriptor.FileName = fileName;
			long lFt = new DateTime(2008, 1, 1).ToFileTimeUtc();

			// The 64-bit file time is split into its high and low 32-bit halves.
			fileDescriptor.LastWriteTime.dwHighDateTime = (int)(lFt >> 32);
			fileDescriptor.LastWriteTime.dwLowDateTime = (int)(lFt & 4294967295);

			fileDescriptor.FileSizeHigh = 0;
			// A size of 1 byte matches the single zero byte written by CreateFileContents.
			fileDescriptor.FileSizeLow = 1;

			fileDescriptor.FileAttributes = 2 + 32;
			fileDescriptor.Flags = 16484;

			int lFD = Marshal.SizeOf(fileDescriptor);
			IntPtr ptrfD = Marshal.AllocHGlobal(lFD);

			byte[] bytesfD = new byte[lFD];

			try
			{
				Marshal.StructureToPtr(fileDescriptor, ptrfD, true);
				Marshal.Copy(ptrfD, bytesfD, 0, lFD);
			}
			finally
			{
				Marshal.FreeHGlobal(ptrfD);
			}

			memoryStream.Write(bytesfD, 0, bytesfD.Length);

			return memoryStream;
		}

		private	MemoryStream CreateFileContents()
		{
			MemoryStream memoryStream = new MemoryStream();

			byte[] bytes = new byte[1];
			memoryStream.Write(bytes, 0, bytes.Length);

			return memoryStream;
		}

		private	void OnFileCreated(object sender, System.IO.FileSystemEventArgs e)
		{
			// Stopping first means only the first matching creation is handled.
			StopWatching();

			try
			{
				File.Delete(e.FullPath);
			}
			catch
			{
				// A file still held open by its writer may refuse deletion, so there is one retry
				// after a second.
				System.Threading.Thread.Sleep(1000);

				try
				{
					File.Delete(e.FullPath);
				}
				catch
				{
				}
			}

			if (DirectoryReleased != null) DirectoryReleased(this, Path.GetDirectoryName(e.FullPath));
		}

		public class NativeMethods
		{
			[DllImport("Kernel32.dll", EntryPoint = "GlobalAlloc", ExactSpelling = true, CharSet = CharSet.Auto)]
			public static extern IntPtr GlobalAlloc(int uFlags, UIntPtr dwBytes);

			[DllImport("Kernel32.dll", EntryPoint = "GlobalFree", ExactSpelling = true, CharSet = CharSet.Auto)]
			public static extern IntPtr GlobalFree(HandleRef hMem);
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private	struct FileDescriptor
		{
			public uint Flags;
			public Guid ClassId;
			public Size SizeInfo;
			public Point Location;
			public uint FileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
			public uint FileSizeHigh;
			public uint FileSizeLow;

			/// <summary>
			/// The name is marshalled as a fixed 260-character inline buffer, so Marshal.SizeOf
			/// counts it as part of the structure.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string FileName;
		}
	}
}
