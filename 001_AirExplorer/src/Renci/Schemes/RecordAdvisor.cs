/*
 * Acts as a drag-and-drop source that offers one virtual .tmp file and uses it to find out where
 * the user dropped. CheckStruct picks a random GUID file name in the temp folder. When the target
 * asks for FileGroupDescriptorW, ExcludeStruct builds a descriptor naming that file. When it asks
 * for FileContents, CollectStruct supplies one zero byte and RunStruct watches each existing
 * logical drive for a file of that name. A Created event stops the watchers and deletes the file,
 * and unless the file is in the temp folder the WorkerIdentifier handlers receive its directory.
 */
using Renci.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Renci.Schemes
{
    internal class RecordAdvisor : DataObject
    {
        /// <summary>
        /// Exposes kernel32 GlobalAlloc under the name VisitInfo and GlobalFree under the name
        /// AwakeInfo.
        /// </summary>
        public class MethodObserverWriter
        {

            [DllImport("Kernel32.dll", EntryPoint = "GlobalAlloc", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr VisitInfo(int size, UIntPtr token);

            [DllImport("Kernel32.dll", EntryPoint = "GlobalFree", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr AwakeInfo(HandleRef spec);
        }

        #region SampleService
        /// <summary>
        /// Sequential layout with the name stored inline as 260 characters lets StructureToPtr
        /// produce the fixed-size record that follows the item count in the FileGroupDescriptorW
        /// data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct StateParam
        {
            public uint specificationParam;
            public Guid itemParam;
            public Size broadcasterParam;
            public Point _IssuerParam;
            public uint m_ReponseParam;
            public System.Runtime.InteropServices.ComTypes.FILETIME repositoryParam;
            public System.Runtime.InteropServices.ComTypes.FILETIME m_ConnectionParam;
            public System.Runtime.InteropServices.ComTypes.FILETIME poolParam;
            public uint _AccountParam;
            public uint publisherParam;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string _InfoParam;
        }

        string bridgeAdvisor;

        string _RuleAdvisor;
        List<FileSystemWatcher> m_InterceptorAdvisor;

        /// <summary>
        /// Handlers added through ResolveStruct receive this object and the directory where the
        /// watched file appeared.
        /// </summary>
        private event WorkerIdentifier m_ParameterAdvisor;
        public void ResolveStruct(WorkerIdentifier instance)
        {
            m_ParameterAdvisor += instance;
        }
        public void CountStruct(WorkerIdentifier item)
        {
            m_ParameterAdvisor -= item;
        }

        void RunStruct()
        {
            // Disposes watchers left from an earlier FileContents request before new ones are
            // made, so repeated requests do not pile up watchers.
            WriteStruct();
            m_InterceptorAdvisor = new List<FileSystemWatcher>();

            string[] logicalDrives = Directory.GetLogicalDrives();
            for (int i = 0; i < logicalDrives.Length; i++)
            {
                var driveletter = logicalDrives[i];
                // Listed drives whose root does not exist are skipped.
                if (!Directory.Exists(driveletter))
                {
                    continue;
                }
                // A drive where watcher setup throws is skipped silently, so the list can hold
                // fewer watchers than there are drives.
                try
                {
                    FileSystemWatcher watcher = new FileSystemWatcher();
                    // The filter is the GUID file name alone, so only a file with exactly that
                    // name on the drive, in any subfolder, raises Created.
                    watcher.Filter = bridgeAdvisor;
                    watcher.NotifyFilter = NotifyFilters.FileName;
                    watcher.Created += new FileSystemEventHandler(RemoveStruct);
                    watcher.IncludeSubdirectories = true;
                    watcher.Path = driveletter;
                    watcher.EnableRaisingEvents = true;
                    m_InterceptorAdvisor.Add(watcher);
                }
                catch { }
            }
        }

        /// <summary>
        /// Releases any watchers that were never stopped by a drop or by a Performed DropEffect
        /// request.
        /// </summary>
        ~RecordAdvisor()
        {
            WriteStruct();
        }

        void WriteStruct()
        {
            // Serializes disposal between Created handlers, GetData and the finalizer; setting the
            // list to null makes later calls do nothing.
            lock (this)
            {
                if (m_InterceptorAdvisor != null)
                {
                    foreach (var it in m_InterceptorAdvisor)
                    {
                        it.Dispose();
                    }
                    m_InterceptorAdvisor.Clear();
                    m_InterceptorAdvisor = null;
                }
            }
        }

        /// <summary>
        /// Must run before a drag starts, since the descriptor, the watcher filter and the
        /// temp-folder check in RemoveStruct all use the name chosen here; it returns the full temp
        /// path of that name.
        /// </summary>
        public string CheckStruct()
        {
            string tempPath = Path.GetTempPath();
            bridgeAdvisor = Guid.NewGuid() + ".tmp";
            _RuleAdvisor = Path.Combine(tempPath, bridgeAdvisor);

            return _RuleAdvisor;
        }

        /// <summary>
        /// Each recognised request first stores fresh data with SetData, and base.GetData then
        /// returns it; a Performed DropEffect request stops the watchers.
        /// </summary>
        public override object GetData(string param, bool secondreguired)
        {
            if (string.Compare(param, "FileGroupDescriptorW", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SetData("FileGroupDescriptorW", ExcludeStruct());
            }
            else if (string.Compare(param, "FileContents", StringComparison.OrdinalIgnoreCase) == 0)
            {
                SetData("FileContents", CollectStruct());
                RunStruct();
            }
            else if (String.Compare(param, "Performed DropEffect", StringComparison.OrdinalIgnoreCase) == 0)
            {
                WriteStruct();
            }
            return base.GetData(param, secondreguired);
        }

        MemoryStream ExcludeStruct()
        {
            MemoryStream result = new MemoryStream();

            // A 4-byte item count of 1 comes before the single descriptor.
            result.Write(BitConverter.GetBytes(1), 0, 4);

            var state = new StateParam();
            state._InfoParam = bridgeAdvisor;
            DateTime fdt = new DateTime(2008, 1, 1);
            // The fixed DateTime becomes a 64-bit FILETIME value, which is split into high and low
            // 32-bit halves for poolParam.
            var val = fdt.ToFileTimeUtc();

            state.poolParam.dwHighDateTime = (int)(val >> 32);
            state.poolParam.dwLowDateTime = (int)(val & 0xFFFFFFFF);
            // A high size word of 0 and a low word of 1 give a file size of 1 byte, matching the
            // one byte CollectStruct writes.
            state._AccountParam = 0;
            state.publisherParam = 1;
            state.m_ReponseParam = 34;
            state.specificationParam = 0x4064;

            int size;
            IntPtr block = Marshal.AllocHGlobal(size = Marshal.SizeOf(state));
            // FileDescriptor always has 592 size
            var res = new byte[size];

            try
            {
                // Copy managed structure to allocated block
                Marshal.StructureToPtr(state, block, true);

                // Move copied structure to managed byte array
                Marshal.Copy(block, res, 0, size);
            }
            finally
            {
                // Free allocated block from memory
                Marshal.FreeHGlobal(block);
            }

            result.Write(res, 0, res.Length);
            return result;
        }

        MemoryStream CollectStruct()
        {
            MemoryStream result = new MemoryStream();
            // A single zero byte is the whole content of the virtual file.
            byte[] content = new byte[1];
            result.Write(content, 0, content.Length);
            return result;
        }

        /// <summary>
        /// the watch event, when temp file is detected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="counter"></param>
        void RemoveStruct(Object sender, FileSystemEventArgs counter)
        {
            // Stops every watcher as soon as the first matching file appears.
            WriteStruct();

            try
            {
                File.Delete(counter.FullPath);
            }
            catch
            {
                // If the first delete throws, for example while the file is still open, it is
                // retried once after a second, and a second failure is ignored.
                Thread.Sleep(1000);
                try
                {
                    File.Delete(counter.FullPath);
                }
                catch
                {
                }
            }

            if (m_ParameterAdvisor != null)
            {
                // A file created in the temp folder itself is not reported. For any other path the
                // handlers get the containing directory, so D:\Work\x.tmp yields D:\Work.
                if (counter.FullPath == Path.Combine(Path.GetTempPath(), bridgeAdvisor))
                {
                    return;
                }

                m_ParameterAdvisor(this, Path.GetDirectoryName(counter.FullPath));
            }
        }
        #endregion
    }
}
