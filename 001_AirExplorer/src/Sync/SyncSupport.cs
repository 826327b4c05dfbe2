using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using CloudClient;
using CloudClient.Model;
using CloudClient.Sync;
using CloudSync.ViewModels;

// What the sync classes (FolderSync/FolderSyncTask, CloudSync/ViewModels/SyncItemViewModel) call and no file of
// the tree holds under a name they fit, written from those calls: the handlers, the local disk items, the path
// filter, the totals of the summary and the texts of the rows (their calls named obfuscated helpers, renamed here).

namespace CloudSync.ViewModels
{
    internal delegate void JobEventHandler(SyncItemViewModel item);
}

namespace FolderSync
{
    internal delegate void FinishedHandler(FolderSyncTask task);

    internal delegate void ItemCompletedHandler(SyncItemViewModel item);

    /// <summary>A local file or folder as the sync lists it.</summary>
    internal abstract class FileSystemItem : IFileSystemItem
    {
        protected readonly string path;

        protected FileSystemItem(string path, FileSystemInfo info)
        {
            this.path = path;
            Name = info.Name;
            UpdatedTime = info.LastWriteTimeUtc;
            CreatedTime = info.CreationTimeUtc;
        }

        public override string FullPath
        {
            get { return path; }
        }

        public bool Delete()
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    internal class LocalFile : FileSystemItem
    {
        public LocalFile(string path) : base(path, new FileInfo(path))
        {
            Size = new FileInfo(path).Length;
        }

        public Hash GetHash(HashEnum type)
        {
            HashAlgorithm algorithm = type == HashEnum.MD5 ? (HashAlgorithm)MD5.Create() : type == HashEnum.SHA256 ? SHA256.Create() : SHA1.Create();
            using (algorithm)
            using (FileStream stream = File.OpenRead(path))
            {
                return new Hash(type, BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "").ToLowerInvariant());
            }
        }
    }

    internal class LocalFolder : FileSystemItem
    {
        public LocalFolder(string path) : base(path, new DirectoryInfo(path))
        {
        }

        public List<LocalFile> GetFiles()
        {
            return Directory.GetFiles(path).Select(f => new LocalFile(f)).ToList();
        }

        public List<LocalFolder> GetFolders()
        {
            return Directory.GetDirectories(path).Select(d => new LocalFolder(d)).ToList();
        }

        /// <summary>The disk is read again on each listing; nothing is kept to drop.</summary>
        public void ResetContent()
        {
        }
    }

    /// <summary>
    /// The sync filter: one wildcard pattern (* and ?) a line; an item whose relative path or name matches one
    /// is left as it is.
    /// </summary>
    internal class PathFilter
    {
        private readonly List<Regex> patterns;

        public PathFilter(string filter)
        {
            patterns = (filter ?? "").Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0)
                .Select(p => new Regex("^" + Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase)).ToList();
        }

        public bool Matches(string relativePath)
        {
            string name = relativePath.Substring(relativePath.LastIndexOf('/') + 1);
            return patterns.Any(p => p.IsMatch(relativePath) || p.IsMatch(relativePath.TrimStart('/')) || p.IsMatch(name));
        }
    }

    /// <summary>The totals of a sync for its report, counted over its rows.</summary>
    internal class SyncStatistics
    {
        public int TotalFiles, TotalFolders, UploadedFiles, DownloadedFiles, IgnoredFiles, DeletedFiles, FailedFiles;
        public int IgnoredFolders, ToRightFolders, ToLeftFolders, DeletedFolders, FailedFolders;
        public long TotalFilesSize, UploadedFilesSize, DownloadedFilesSize, IgnoredFilesSize, DeletedFilesSize, FailedFilesSize;

        public SyncStatistics(IEnumerable<KeyValuePair<string, SyncItemViewModel>> items)
        {
            foreach (SyncItemViewModel item in items.Select(k => k.Value))
            {
                SyncAction action = item.SyncActionValue;
                bool failed = item.State == TaskState.Error;
                if (item.IsFolderInvolved())
                {
                    TotalFolders++;
                    if (failed) FailedFolders++;
                    else if (action == SyncAction.CopyToRight) ToRightFolders++;
                    else if (action == SyncAction.CopyToLeft) ToLeftFolders++;
                    else if (action == SyncAction.DeleteLeft || action == SyncAction.DeleteRight) DeletedFolders++;
                    else IgnoredFolders++;
                    continue;
                }
                long size = item.Size;
                TotalFiles++;
                TotalFilesSize += size;
                if (failed) { FailedFiles++; FailedFilesSize += size; }
                else if (action == SyncAction.CopyToRight) { UploadedFiles++; UploadedFilesSize += size; }
                else if (action == SyncAction.CopyToLeft) { DownloadedFiles++; DownloadedFilesSize += size; }
                else if (action == SyncAction.DeleteLeft || action == SyncAction.DeleteRight) { DeletedFiles++; DeletedFilesSize += size; }
                else { IgnoredFiles++; IgnoredFilesSize += size; }
            }
        }
    }

    /// <summary>The texts and small helpers of the sync rows and report.</summary>
    internal static class SyncText
    {
        public static string FormatSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString(unit == 0 ? "0" : "0.##") + " " + units[unit];
        }

        public static string FormatSpeed(double speed)
        {
            return FormatSize((long)speed) + "/s";
        }

        public static string StateName(TaskState state)
        {
            return Localization2.Localizer.GetInstance().Translate(state.ToString().ToUpperInvariant());
        }

        public static string OperationName(TaskOperation operation)
        {
            return Localization2.Localizer.GetInstance().Translate(operation.ToString().ToUpperInvariant());
        }

        public static string ActionName(SyncAction action)
        {
            return Localization2.Localizer.GetInstance().Translate(action.ToString().ToUpperInvariant());
        }

        /// <summary>The action whose text ActionName gives (the options dialog's combos show those texts).</summary>
        public static SyncAction ActionFromName(string name)
        {
            return Enum.GetValues(typeof(SyncAction)).Cast<SyncAction>().FirstOrDefault(action => ActionName(action) == name);
        }

        /// <summary>
        /// The report's HTML template, a resource of the program that the tree doesn't hold: written from the places
        /// CreateReport fills (the labels are translated keys, the error rows go in ErrorsList).
        /// </summary>
        public static string ReportTemplate()
        {
            return "<html><head><meta charset='utf-8'><title><%=Title%></title></head><body style='font-family:sans-serif'>\r\n"
                + "<h2><%=Title%></h2><table>\r\n"
                + "<tr><td><%=LBL_SOURCE%></td><td><%=Source%> <%=SourceAccount%></td><td><%=SourcePath%></td></tr>\r\n"
                + "<tr><td><%=LBL_DESTINATION%></td><td><%=Destination%> <%=DestinationAccount%></td><td><%=DestinationPath%></td></tr>\r\n"
                + "<tr><td><%=LBL_SYNCHRONIZATION%></td><td colspan='2'><%=SyncType%></td></tr>\r\n"
                + "<tr><td><%=LBL_COMPAREHASH%></td><td colspan='2'><%=HashEnabled%></td></tr>\r\n"
                + "<tr><td><%=LBL_FILTER%></td><td colspan='2'><%=Filter%></td></tr>\r\n"
                + "<tr><td><%=LBL_STARTED%></td><td><%=Started%></td><td><%=ComparisonDuration%></td></tr>\r\n"
                + "<tr><td><%=LBL_TRANSFERSTARTED%></td><td><%=TransferStarted%></td><td><%=TransferDuration%></td></tr>\r\n"
                + "<tr><td><%=LBL_FINISHED%></td><td colspan='2'><%=Finished%></td></tr>\r\n"
                + "<tr><td><%=LBL_SYNCTASKS%></td><td><%=TotalTasks%></td><td><%=TotalSize%> (<%=TransferSize%>)</td></tr>\r\n"
                + "<tr><td><%=LBL_FOLDERS%></td><td><%=TotalFolders%></td><td><%=ToRightFolders%> / <%=ToLeftFolders%> / <%=DeletedFolders%> / <%=IgnoredFolders%> / <%=FailedFolders%></td></tr>\r\n"
                + "<tr><td><%=LBL_FILES%></td><td><%=TotalFiles%> (<%=TotalFilesSize%>)</td><td><%=UploadedFiles%> (<%=UploadedFilesSize%>) / <%=DownloadedFiles%> (<%=DownloadedFilesSize%>) / \r\n"
                + "<%=DeletedFiles%> (<%=DeletedFilesSize%>) / <%=IgnoredFiles%> (<%=IgnoredFilesSize%>) / <%=FailedFiles%> (<%=FailedFilesSize%>)</td></tr>\r\n"
                + "</table><div style='display:<%=NOERRORS%>'><%=LBL_SYNCENEDOK%></div>\r\n"
                + "<div style='display:<%=ERRORS%>'><h3><%=LBL_ERRORS%>: <%=TotalErrors%></h3><div style='display:table'><%=ErrorsList%></div></div></body></html>";
        }

        /// <summary>A hash kind both sides can give: local files give any, cloud files those of their provider.</summary>
        public static HashEnum? CommonHash(IFileSystemItem left, IFileSystemItem right)
        {
            List<HashEnum> kinds = new List<HashEnum> { HashEnum.MD5, HashEnum.SHA1, HashEnum.SHA256 };
            foreach (IFileSystemItem item in new[] { left, right })
            {
                if (item is ICloudFile)
                {
                    kinds = kinds.Intersect((item as ICloudFile).CloudProvider.SupportedHashes ?? new List<HashEnum>()).ToList();
                }
            }
            return kinds.Count > 0 ? kinds[0] : (HashEnum?)null;
        }

        public static Hash GetHash(IFileSystemItem item, HashEnum type)
        {
            return item is ICloudFile ? (item as ICloudFile).GetHash(type) : (item as LocalFile).GetHash(type);
        }
    }
}
