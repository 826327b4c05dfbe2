namespace AirExplorer
{
	internal class TempOpenFileManager
	{
		public static TempOpenFileManager GetInstance()
		{
			return TempOpenFileManager.instance;
		}

		public TempOpenFileManager()
		{
			this.openedFiles = new global::System.Collections.Generic.List<TempOpenFileManager.OpenedFile>();
		}

		/// <summary>
		/// Marks the file read-only before opening, so the program that opens it cannot save
		/// changes back to this copy.
		/// </summary>
		public void OpenFile(string destination)
		{
			global::System.IO.File.SetAttributes(destination, global::System.IO.FileAttributes.ReadOnly);
			bool unix = global::System.Environment.OSVersion.Platform == global::System.PlatformID.Unix;
			// Process.Start can return null when the shell hands the file to an already running
			// process; xdg-open ends once it has handed the file on. Such a file is then only
			// removed by DeleteAll.
			global::System.Diagnostics.Process process = TempOpenFileManager.Start(destination);
			if (unix)
			{
				process = null;
			}
			TempOpenFileManager.OpenedFile openedFile = default(TempOpenFileManager.OpenedFile);
			openedFile.FilePath = destination;
			openedFile.Process = process;
			lock (this.openedFiles) this.openedFiles.Add(openedFile);
			if (process != null)
			{
				process.EnableRaisingEvents = true;
				process.Exited += delegate(object sender, global::System.EventArgs e)
				{
					// Remove matches the struct by value, that is, by the same path and process.
					lock (this.openedFiles) this.openedFiles.Remove(openedFile);
					try
					{
						global::System.IO.FileInfo fileInfo = new global::System.IO.FileInfo(destination);
						// File.Delete fails on read-only files, so the flag is cleared first. Any
						// failure, such as the file still being locked, is ignored.
						fileInfo.IsReadOnly = false;
						global::System.IO.File.Delete(destination);
					}
					catch
					{
					}
				};
			}
		}

		/// <summary>
		/// Hands the file to the program the system has for it. On Unix the desktop's program opens it through xdg-open (Mono's
		/// shell execute refuses documents).
		/// </summary>
		public static global::System.Diagnostics.Process Start(string path)
		{
			bool unix = global::System.Environment.OSVersion.Platform == global::System.PlatformID.Unix;
			global::System.Diagnostics.ProcessStartInfo processStartInfo = unix ? new global::System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + path.Replace("\"", "\\\"") + "\"") : new global::System.Diagnostics.ProcessStartInfo(path);
			processStartInfo.UseShellExecute = !unix;
			return global::System.Diagnostics.Process.Start(processStartInfo);
		}

		/// <summary>
		/// Deletes every tracked file but leaves the list as it is. One file failing does not stop
		/// the rest.
		/// </summary>
		public void DeleteAll()
		{
			lock (this.openedFiles)
			using (global::System.Collections.Generic.List<TempOpenFileManager.OpenedFile>.Enumerator enumerator = this.openedFiles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TempOpenFileManager.OpenedFile item = enumerator.Current;
					try
					{
						global::System.IO.FileInfo fileInfo = new global::System.IO.FileInfo(item.FilePath);
						fileInfo.IsReadOnly = false;
						global::System.IO.File.Delete(item.FilePath);
					}
					catch
					{
					}
				}
			}
		}

		static TempOpenFileManager()
		{
			global::AirExplorer.TempOpenFileManager.instance = new global::AirExplorer.TempOpenFileManager();
		}

		private static global::AirExplorer.TempOpenFileManager instance;

		private global::System.Collections.Generic.List<TempOpenFileManager.OpenedFile> openedFiles;

		private struct OpenedFile
		{
			public global::System.Diagnostics.Process Process;

			public string FilePath;
		}
	}
}
