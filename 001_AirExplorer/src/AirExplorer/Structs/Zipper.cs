/*
 * Compresses a single file or a whole folder tree into a zip stream with SharpZipLib, taking the
 * level and an optional AES-256 password from ZipOptions. ZipToTempFile creates a uniquely named
 * file in a shared temp folder, remembers its path and passes its stream to Zip. Zip then chooses
 * the file path or the folder path from the source's attributes. Both paths call the m_Progress
 * handlers with bytes done and the total, roughly once per second and again at completion. Cancel
 * sets a flag that the read loop and the FastZip callbacks check. Zip clears that flag at its
 * start, so Cancel only takes effect during a running call.
 */
using AirExplorer.Classes;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Roles;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System;
using System.IO;

namespace AirExplorer.Structs
{
    class Zipper
    {
        private bool m_Cancelled;
        private string m_ZipPath;
        private DecoratorObject m_Progress;
        public string GetZipPath()
        { return m_ZipPath; }
        public void AddProgressHandler(DecoratorObject instance)
        { m_Progress += instance; }
        public void RemoveProgressHandler(DecoratorObject key)
        { m_Progress -= key; }
        /// <summary>
        /// Removes the whole shared temp folder and every archive in it. Any failure, such as a
        /// file still being open, is ignored.
        /// </summary>
        public static void DeleteTempFolder()
        {
            try
            {
                string text = Zipper.GetTempFolder();
                if (Directory.Exists(text))
                {
                    Directory.Delete(text, true);
                }
            }
            catch
            {
            }
        }
        public void Cancel()
        {
            this.m_Cancelled = true;
        }
        private static string GetTempFolder()
        {
            return Path.Combine(
                Path.GetTempPath(),
                FacadeIdentifier.CreateStub() + "_Temp_Zip"
            );
        }
        public string ZipToTempFile(string spec, ZipOptions pol)
        {
            string fileName = Path.GetFileName(spec);
            string text = Zipper.GetTempFolder();
            Directory.CreateDirectory(text);
            // The GUID suffix keeps names unique, so zipping the same source twice yields two
            // files rather than one overwriting the other.
            this.m_ZipPath = Path.Combine(
                text,
                fileName + "_" + Guid.NewGuid().ToString() + ".zip");
            using (FileStream fileStream = File.Create(this.m_ZipPath))
            {
                this.Zip(spec, pol, fileStream);
            }
            return this.m_ZipPath;
        }
        public void Zip(string v, ZipOptions cust, Stream util)
        {
            this.m_Cancelled = false;
            // File.GetAttributes throws if the path does not exist, so a missing source fails here
            // before any entry is written.
            if ((File.GetAttributes(v) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                this.ZipFolder(v, cust, util);
                return;
            }
            this.ZipSingleFile(v, cust, util);
        }
        private void ZipSingleFile(string info, ZipOptions ord, Stream rule)
        {
            try
            {
                // Starting at MinValue makes the first chunk pass the one-second test, so progress
                // is reported at once.
                DateTime now = DateTime.MinValue;
                using (Stream stream = File.OpenRead(info))
                {
                    using (ZipOutputStream zipOutputStream = new ZipOutputStream(rule))
                    {
                        zipOutputStream.SetLevel((int)ord.GetCompressionLevel());
                        zipOutputStream.UseZip64 = UseZip64.Dynamic;
                        // The password is set only when it is non-empty. Together with AESKeySize
                        // 256 on the entry below, this makes the entry AES-encrypted; otherwise it
                        // is written without encryption.
                        if (!string.IsNullOrEmpty(ord.Password))
                        {
                            zipOutputStream.Password = ord.Password;
                        }
                        FileInfo fileInfo = new FileInfo(info);
                        long length = fileInfo.Length;
                        ZipEntry zipEntry = new ZipEntry(Path.GetFileName(info));
                        zipEntry.Size = length;
                        zipEntry.DateTime = FileInfoExtensions.CustomizeStub(fileInfo);
                        zipEntry.IsUnicodeText = true;
                        if (!string.IsNullOrEmpty(ord.Password))
                        {
                            zipEntry.AESKeySize = 256;
                        }
                        zipOutputStream.PutNextEntry(zipEntry);
                        // Reads in 512 KiB chunks. A zero-byte read marks the end of the file,
                        // flushes the zip stream and ends the loop.
                        byte[] array = new byte[524288];
                        bool flag = true;
                        while (flag)
                        {
                            int num;
                            if ((num = stream.Read(array, 0, array.Length)) > 0)
                            {
                                zipOutputStream.Write(array, 0, num);
                            }
                            else
                            {
                                zipOutputStream.Flush();
                                flag = false;
                            }
                            // Progress fires when more than a second has passed or when the whole
                            // file has been read, so a read that finishes within a second still
                            // reports its final position.
                            if (DateTime.Now - now > new TimeSpan(0, 0, 1) || stream.Position == stream.Length)
                            {
                                DecoratorObject handler = m_Progress;
                                if (handler != null)
                                {
                                    handler(this, new CustomerSchema(stream.Position, stream.Length, stream.Position));
                                }
                                now = DateTime.Now;
                            }
                            // Cancelling leaves the loop early, but the entry is still closed
                            // below and the finally block still runs.
                            if (this.m_Cancelled)
                            {
                                break;
                            }
                        }
                        zipOutputStream.CloseEntry();
                    }
                }
            }
            finally
            {
                if (this.m_Cancelled && this.m_ZipPath != null)
                {
                    File.Delete(this.m_ZipPath);
                }
            }
        }
        private void ZipFolder(string setup, ZipOptions result, Stream helper)
        {
            long bytesTotal = Zipper.GetFolderSize(new DirectoryInfo(setup));
            long processedBytes = 0L;
            DateTime now = DateTime.MinValue;
            FastZipEvents fastZipEvents = new FastZipEvents();
            fastZipEvents.Progress = delegate(object s, ProgressEventArgs pe)
            {
                // pe.Processed counts bytes of the current file only, so the totals of earlier
                // files are added to it. For example, with files of 100 and 50 bytes, 20 bytes
                // into the second file gives 120 of 150.
                long num = processedBytes + pe.Processed;
                // A file's bytes join processedBytes only once its event reports 100 percent, so
                // they are not counted twice.
                if (pe.PercentComplete == 100f)
                {
                    processedBytes += pe.Processed;
                }
                if (DateTime.Now - now > new TimeSpan(0, 0, 1) || num == bytesTotal)
                {
                    DecoratorObject handler = m_Progress;
                    if (handler != null)
                    {
                        handler(this, new CustomerSchema(num, bytesTotal, num));
                    }
                    now = DateTime.Now;
                }

                // Returning false here and in the two scan callbacks asks FastZip to stop once
                // Cancel has been called.
                pe.ContinueRunning = !this.m_Cancelled;
            };
            fastZipEvents.CompletedFile = ((object s, ScanEventArgs pe) => pe.ContinueRunning = !this.m_Cancelled);
            fastZipEvents.ProcessFile = ((object s, ScanEventArgs pe) => pe.ContinueRunning = !this.m_Cancelled);
            fastZipEvents.ProgressInterval = new TimeSpan(0, 0, 1);
            ZipEntryFactory entryFactory = new ZipEntryFactory
            {
                IsUnicodeText = true
            };
            FastZip fastZip = new FastZip(fastZipEvents);
            fastZip.EntryFactory = entryFactory;
            fastZip.UseZip64 = UseZip64.Dynamic;
            fastZip.CreateEmptyDirectories = true;
            fastZip.CompressionLevel = (Deflater.CompressionLevel)result.GetCompressionLevel();
            if (!string.IsNullOrEmpty(result.Password))
            {
                fastZip.EntryEncryptionMethod = ZipEncryptionMethod.AES256;
                fastZip.Password = result.Password;
            }
            // The true argument recurses into subfolders, and the two null arguments leave the
            // file and directory filters unset.
            fastZip.CreateZip(helper, setup, true, null, null);
        }
        /// <summary>
        /// Sums the file lengths in this folder plus, recursively, those in every subfolder. An
        /// empty folder gives zero, and an inaccessible one throws from GetFiles or GetDirectories.
        /// </summary>
        private static long GetFolderSize(DirectoryInfo value)
        {
            long num = 0L;
            FileInfo[] files = value.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo fileInfo = files[i];
                num += fileInfo.Length;
            }
            DirectoryInfo[] directories = value.GetDirectories();
            for (int i = 0; i < directories.Length; i++)
            {
                DirectoryInfo value2 = directories[i];
                num += Zipper.GetFolderSize(value2);
            }
            return num;
        }
    }
}
