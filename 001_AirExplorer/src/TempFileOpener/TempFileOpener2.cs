/*
 * Opens local files read-only in their associated application and deletes each one once its
 * process exits. The shared instance keeps a locked list of opened files so CleanUp can delete any
 * that remain, for instance when Process.Start returned no process to watch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.Cryptography;
namespace TempFileOpener
{
    internal class TempFileOpener2
    {
        private static TempFileOpener2 instance;
        private List<OpenedFile> openedFiles;
        public static TempFileOpener2 Instance { get { return instance; } }
        public TempFileOpener2() { openedFiles = new List<OpenedFile>(); }
        public void OpenReadOnly(string path)
        {
            string destination = path;
            // SetAttributes replaces all existing attributes with ReadOnly.
            File.SetAttributes(destination, FileAttributes.ReadOnly);
            Process process = Process.Start(new ProcessStartInfo(destination) { UseShellExecute = true });
            OpenedFile op = new OpenedFile
            {
                FilePath = destination,
                ProcessHandle = process
            };
            lock (openedFiles) openedFiles.Add(op);
            if (process != null)
            {
                process.EnableRaisingEvents = true;
                process.Exited += delegate (object sender, EventArgs e)
                {
                    // Exited runs on another thread, hence the lock; Remove matches op by its
                    // field values because OpenedFile is a struct.
                    lock (openedFiles) openedFiles.Remove(op);
                    try
                    {
                        // The read-only flag must be cleared before File.Delete can remove the
                        // file; errors such as the file still being in use are ignored.
                        FileInfo f = new FileInfo(destination);
                        f.IsReadOnly = false;
                        File.Delete(destination);
                    }
                    catch
                    {
                    }
                };
            }
        }
        public void CleanUp()
        {
            // Entries are not removed here, so a second call tries the same paths again.
            lock (openedFiles)
            foreach (OpenedFile openedFile in openedFiles)
            {
                try
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(openedFile.FilePath);
                    fileInfo.IsReadOnly = false;
                    System.IO.File.Delete(openedFile.FilePath);
                }
                catch
                {
                }
            }
        }
        static TempFileOpener2() { instance = new TempFileOpener2(); }
        private struct OpenedFile
        {
            public Process ProcessHandle;
            public string FilePath;
        }
    }
}
