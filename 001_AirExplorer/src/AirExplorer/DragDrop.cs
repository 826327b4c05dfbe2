/*
 * Detects where a drag-and-drop lands and runs shell file operations. DropTargetDataObject offers
 * a one-byte virtual file under a fresh temp name, then watches every logical drive for a file of
 * that name. When the drop target writes it, the watcher deletes it and reports its folder through
 * DropTargetFound. FileOperation packs source and destination lists into a shell file-operation
 * call and reads back any rename mappings as NameMapping pairs. CreateTempFileName must run before
 * GetData is asked for the descriptor or contents, because both rely on the name it sets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;

namespace AirExplorer
{
    /// <summary>
    /// Its GetData hands out a placeholder file and uses the placeholder's creation on disk to find
    /// the folder the user dropped it into.
    /// </summary>
    internal class DropTargetDataObject : DataObject
    {
        public event DropTargetFoundHandler DropTargetFound;

        /// <summary>
        /// Each logical drive gets one watcher that filters on the exact temp name and includes
        /// subdirectories, so the file is seen wherever it is created. Old watchers are stopped
        /// first, so repeated contents requests replace the set rather than add to it. A drive
        /// whose watcher cannot be set up is skipped silently.
        /// </summary>
        private void StartWatching()
        {
            StopWatching();
            watchers = new List<FileSystemWatcher>();
            string[] array = Directory.GetLogicalDrives();
            int i = 0;
            while (i < array.Length)
            {
                string text = array[i];
                if (Directory.Exists(text))
                {
                    try
                    {
                        var fileSystemWatcher = new FileSystemWatcher();
                        fileSystemWatcher.Filter = tempFileName;
                        fileSystemWatcher.NotifyFilter = NotifyFilters.FileName;
                        fileSystemWatcher.Created += OnWatcherCreated;
                        fileSystemWatcher.IncludeSubdirectories = true;
                        fileSystemWatcher.Path = text;
                        fileSystemWatcher.EnableRaisingEvents = true;
                        watchers.Add(fileSystemWatcher);
                    }
                    catch
                    {
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Watchers left running when the object is collected are disposed here.
        /// </summary>
        ~DropTargetDataObject()
        {
            StopWatching();
        }

        /// <summary>
        /// The lock keeps a watcher callback and a GetData request from disposing and clearing the
        /// same list at once.
        /// </summary>
        private void StopWatching()
        {
            lock (this)
            {
                if (watchers != null)
                {
                    foreach (var fileSystemWatcher in watchers)
                    {
                        fileSystemWatcher.Dispose();
                    }
                    watchers.Clear();
                    watchers = null;
                }
            }
        }

        public string CreateTempFileName()
        {
            string tempPath = Path.GetTempPath();
            tempFileName = Guid.NewGuid().ToString() + ".tmp";
            tempFilePath = Path.Combine(tempPath, tempFileName);
            return tempFilePath;
        }

        /// <summary>
        /// The descriptor is rebuilt on each request. Watching starts when contents are asked for,
        /// since the target will write the file only after that. Watching stops once the drop
        /// effect is reported.
        /// </summary>
        public override object GetData(string format, bool autoConvert)
        {
            if (string.Compare(format, "FileGroupDescriptorW", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SetData("FileGroupDescriptorW", CreateFileGroupDescriptor());
            }
            else if (string.Compare(format, "FileContents", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SetData("FileContents", CreateFileContents());
                StartWatching();
            }
            else if (string.Compare(format, "Performed DropEffect", StringComparison.OrdinalIgnoreCase) == 0)
            {
                StopWatching();
            }
            return base.GetData(format, autoConvert);
        }

        /// <summary>
        /// The stream is a file group descriptor: a 4-byte count of 1, then one marshalled
        /// FILEDESCRIPTOR whose name is the temp name and whose size is 1 byte, matching
        /// CreateFileContents.
        /// </summary>
        private MemoryStream CreateFileGroupDescriptor()
        {
            var memoryStream = new MemoryStream();
            memoryStream.Write(BitConverter.GetBytes(1), 0, 4);
            var fileDescriptor = default(FILEDESCRIPTOR);
            fileDescriptor.cFileName = tempFileName;
            var utcDateTime = new DateTime(2008, 1, 1).ToFileTimeUtc();
            // The 64-bit file time is split into its high and low 32-bit halves for the FILETIME
            // fields.
            fileDescriptor.ftLastWriteTime.dwHighDateTime = (int)(utcDateTime >> 32);
            fileDescriptor.ftLastWriteTime.dwLowDateTime = (int)(utcDateTime & 4294967295L);
            fileDescriptor.nFileSizeHigh = 0U;
            fileDescriptor.nFileSizeLow = 1U;
            fileDescriptor.dwFileAttributes = 34U;
            fileDescriptor.dwFlags = 16484U;
            // The struct is marshalled into unmanaged memory and copied back out to get its native
            // byte layout, and the buffer is freed even if marshalling throws.
            int size = Marshal.SizeOf(fileDescriptor);
            IntPtr intPtr = Marshal.AllocHGlobal(size);
            byte[] array = new byte[size];
            try
            {
                Marshal.StructureToPtr(fileDescriptor, intPtr, true);
                Marshal.Copy(intPtr, array, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
            memoryStream.Write(array, 0, array.Length);
            return memoryStream;
        }

        /// <summary>
        /// The contents are a single zero byte, enough for the target to create a file that the
        /// watchers can notice.
        /// </summary>
        private MemoryStream CreateFileContents()
        {
            MemoryStream memoryStream = null;
            memoryStream = new MemoryStream();
            byte[] array = new byte[1];
            memoryStream.Write(array, 0, array.Length);
            return memoryStream;
        }

        /// <summary>
        /// Watching stops before anything else, so later creations of the same name are not
        /// reported again.
        /// </summary>
        private void OnWatcherCreated(object sender, FileSystemEventArgs e)
        {
            StopWatching();
            try
            {
                File.Delete(e.FullPath);
            }
            catch
            {
                // If the first delete fails, perhaps because the writer still holds the file open,
                // it waits one second and tries once more. A second failure is ignored.
                Thread.Sleep(1000);
                try
                {
                    File.Delete(e.FullPath);
                }
                catch
                {
                }
            }
            if (DropTargetFound != null)
            {
                // Handlers receive the folder holding the created file, not the file path.
                DropTargetFound(this, Path.GetDirectoryName(e.FullPath));
            }
        }

        public DropTargetDataObject()
        {
        }

        private string tempFileName;

        private string tempFilePath;

        private List<FileSystemWatcher> watchers;

        public class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "GlobalAlloc", CharSet = CharSet.Auto, ExactSpelling = true)]
            public static extern IntPtr GlobalAlloc(int uFlags, UIntPtr dwBytes);

            [DllImport("kernel32.dll", EntryPoint = "GlobalFree", CharSet = CharSet.Auto, ExactSpelling = true)]
            public static extern IntPtr GlobalFree(HandleRef handle);

            public NativeMethods()
            {
            }
        }

        /// <summary>
        /// Field order and the 260-character inline name fix the native layout written into the
        /// descriptor stream, so fields must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct FILEDESCRIPTOR
        {
            public uint dwFlags;

            public Guid clsid;

            public Size sizel;

            public Point pointl;

            public uint dwFileAttributes;

            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;

            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;

            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;

            public uint nFileSizeHigh;

            public uint nFileSizeLow;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }
    }

    /// <summary>
    /// An immutable pair of old and new path, filled from the shell's rename mappings.
    /// </summary>
    internal class NameMapping
    {
        private string key;

        private string value;

        public NameMapping(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public string Key
        {
            get
            {
                return key;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
        }
    }

    internal partial class FileOperation
    {
        public FileOperationType Operation;

        public IntPtr OwnerHandle;

        public FileOperationFlags Flags;

        public string ProgressTitle;

        public string[] SourceFiles;

        public string[] DestinationFiles;

        public NameMapping[] NameMappings;

        /// <summary>
        /// Defaults: a copy with no owner window, an empty progress title and no mappings.
        /// </summary>
        public FileOperation()
        {
            Operation = FileOperationType.FO_COPY;
            OwnerHandle = IntPtr.Zero;
            Flags = FileOperationFlags.FOF_ALLOWUNDO | FileOperationFlags.FOF_NO_CONNECTED_ELEMENTS | FileOperationFlags.FOF_WANTNUKEWARNING;
            ProgressTitle = "";
            NameMappings = null;
        }

        /// <summary>
        /// Returns false if the shell call fails or reports aborted operations. Otherwise it
        /// returns true after collecting rename mappings.
        /// </summary>
        public bool Execute()
        {
            var fileOp = default(ShellApi.SHFILEOPSTRUCT);
            fileOp.hwnd = OwnerHandle;
            fileOp.wFunc = (uint)Operation;
            var text = BuildMultiString(SourceFiles);
            var text2 = BuildMultiString(DestinationFiles);
            fileOp.pFrom = Marshal.StringToHGlobalUni(text);
            fileOp.pTo = Marshal.StringToHGlobalUni(text2);
            // Only the low 16 bits of Flags survive this cast.
            fileOp.fFlags = (ushort)Flags;
            fileOp.lpszProgressTitle = ProgressTitle;
            fileOp.fAnyOperationsAborted = 0;
            fileOp.hNameMappings = IntPtr.Zero;
            // Reset before the call so mappings from an earlier run never linger after this one.
            NameMappings = new NameMapping[0];
            var num = ShellApi.SHFileOperation(ref fileOp);
            // The change notification is sent whether or not the operation succeeded.
            ShellApi.SHChangeNotify(2147483647U, 3U, IntPtr.Zero, IntPtr.Zero);
            if (num != 0)
            {
                return false;
            }
            if (fileOp.fAnyOperationsAborted != 0)
            {
                return false;
            }
            if (fileOp.hNameMappings != IntPtr.Zero)
            {
                // The handle points to a count and a pointer to a packed array. Each entry is read
                // in turn by advancing the pointer one struct size, and the shell's memory is
                // freed once every entry has been copied.
                var mappingHandle = (ShellApi.SHNAMEMAPPINGHANDLE)Marshal.PtrToStructure(fileOp.hNameMappings, typeof(ShellApi.SHNAMEMAPPINGHANDLE));
                NameMappings = new NameMapping[mappingHandle.Count];
                var intPtr = mappingHandle.Mappings;
                for (var i = 0; i < mappingHandle.Count; i++)
                {
                    var mapping = (ShellApi.SHNAMEMAPPING)Marshal.PtrToStructure(intPtr, typeof(ShellApi.SHNAMEMAPPING));
                    NameMappings[i] = new NameMapping(mapping.OldPath, mapping.NewPath);
                    intPtr += Marshal.SizeOf(typeof(ShellApi.SHNAMEMAPPING));
                }
                ShellApi.SHFreeNameMappings(fileOp.hNameMappings);
            }
            return true;
        }

        /// <summary>
        /// Joins items into a double-null-terminated list: ["a","b"] gives "a\0b\0\0". A null array
        /// gives an empty string, so the unmanaged copy holds only a terminator.
        /// </summary>
        private static string BuildMultiString(string[] items)
        {
            var text = "";
            if (items == null)
            {
                return "";
            }
            for (var i = 0; i < items.Length; i++)
            {
                text = text + items[i] + '\0';
            }
            text += '\0';
            return text;
        }
    }
}
