using System.Collections.Generic;
using System.Linq;

namespace CloudClient.Model
{
    public abstract class ICloudFile : ICloudItem
    {
        public abstract bool Touch(System.DateTime created, System.DateTime modified);
        public abstract byte[] GetThumbnail();
        public abstract IDownloader CreateDownloader(ref string error);
        public abstract string GetDownloadUrl();
        public virtual Hash GetHash(HashEnum type)
        {
            return null;
        }
        public virtual CloudResult GetVersions()
        {
            return new CloudResultError("not supported");
        }
        public virtual IDownloader GetVersionDownloader(FileVersion version)
        {
            return null;
        }
        public virtual CloudResult RestoreVersion(FileVersion version)
        {
            return new CloudResultError("not supported");
        }
    }
    public abstract class ICloudFolder : ICloudItem
	{
		private bool globalCode = false;
		private List<ICloudFolder> iteratorCode = null;
		private List<ICloudFile> _DicCode = null;
		public abstract bool Refresh();
        public abstract CloudResult CreateSubfolder(string name);
		public abstract IUploader CreateUploader(System.IO.Stream stream, string name, long size, System.DateTime created, System.DateTime modified, string extra = "");
        /// <summary>
        /// Name equality follows the service: when it reports CaseInsensitive, "Report.txt" and
        /// "report.txt" are the same entry; otherwise they are two distinct entries.
        /// </summary>
        protected bool IncludeMap(string instance, string cont)
        {
            if (CloudProvider.SupportsFeature(CloudFeatures.CaseInsensitive))
            {
                return string.Equals(instance, cont, System.StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(instance, cont, System.StringComparison.Ordinal);
        }
        public List<ICloudFile> Files
        {
            get { return _DicCode; }
            protected set { _DicCode = value; }
        }
        public List<ICloudFolder> SubDirectories
        {
            get { return iteratorCode; }
            protected set { iteratorCode = value; }
        }
        /// <summary>
        /// Loads the folder first if it was never loaded or is marked stale. Returns null if that
        /// load fails, so null means either "not found" or "could not list".
        /// </summary>
        public ICloudFolder GetSubfolderByName(string v)
        {
            // A failed refresh yields null rather than a possibly outdated match.
            if (!RefreshIfNeeded()) { return null; }
            lock (SubDirectories)
            {
                return SubDirectories.FirstOrDefault(delegate (ICloudFolder f)
                {
                    return IncludeMap(f.Name, v);
                });
            }
        }
        public ICloudFile GetFileByName(string key)
        {
            if (!RefreshIfNeeded()) { return null; }
            lock (Files)
            {
                return Files.FirstOrDefault(delegate (ICloudFile f)
                {
                    return IncludeMap(f.Name, key);
                });
            }
        }
        /// <summary>
        /// Merges a freshly listed set of subfolders into the existing list instead of replacing
        /// it. Objects already held elsewhere stay valid and only take over the new server data.
        /// Entries that no longer exist are dropped, and new ones are appended. The argument list
        /// is consumed by this merge.
        /// </summary>
        protected void SetSubDirectories(List<ICloudFolder> task)
        {
            // Clears the stale flag before merging, so the folder counts as current once this
            // returns.
            globalCode = false;
            if (SubDirectories == null)
            {
                SubDirectories = task;
                return;
            }
            List<ICloudFolder> c = new List<ICloudFolder>();
            lock (SubDirectories)
            {
                foreach (ICloudFolder e in SubDirectories)
                {
                    // Matching uses IncludeMap, so on case-insensitive services a case-only change
                    // on the server updates the existing entry rather than replacing it.
                    ICloudFolder f = task.Find(delegate (ICloudFolder o) { return IncludeMap(o.Name, e.Name); });
                    if (f == null) { c.Add(e); }
                    else { e.CopyFrom(f); }
                    // When f is null this Remove does nothing. Otherwise it takes the matched
                    // entry out, so that only unmatched new entries remain for AddRange.
                    task.Remove(f);
                }
                foreach (ICloudFolder r in c) SubDirectories.Remove(r);
                SubDirectories.AddRange(task);
            }
        }
        /// <summary>
        /// Same merge as SetSubDirectories, applied to the file list.
        /// </summary>
        protected void SetFiles(List<ICloudFile> first)
        {
            globalCode = false;
            if (Files == null)
            {
                Files = first;
                return;
            }
            lock (Files)
            {
                List<ICloudFile> c = new List<ICloudFile>();
                foreach (ICloudFile e in Files)
                {
                    ICloudFile f = first.Find(delegate (ICloudFile o) { return IncludeMap(o.Name, e.Name); });
                    if (f == null) { c.Add(e); }
                    else { e.CopyFrom(f); }
                    first.Remove(f);
                }
                foreach (ICloudFile r in c) Files.Remove(r);
                Files.AddRange(first);
            }
        }
        /// <summary>
        /// Only marks this folder and every loaded descendant stale; nothing is fetched until the
        /// next lookup calls RefreshIfNeeded.
        /// </summary>
        public void ResetContent()
        {
            CalcMap();
        }
        /// <summary>
        /// Recreates this folder by name under destination when it is absent, then copies files and
        /// subfolders into it. The results of the file copies are not used; only the subfolder
        /// results decide the return value. Any exception gives false.
        /// </summary>
        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {
                RefreshIfNeeded();
                if (destination.GetSubfolderByName(this.Name) == null)
                {
                    destination.CreateSubfolder(this.Name);
                }
                ICloudFolder tDes = destination.GetSubfolderByName(Name);
                foreach (ICloudFile item in Files)
                {
                    item.Copy(tDes);
                }
                bool result = true;
                foreach (ICloudFolder queueMapper in this.SubDirectories)
                {
                    result = (bool)queueMapper.Copy(tDes) && result;
                }
                return result;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Uses an explicit stack instead of recursion, so deep trees cannot exhaust the call
        /// stack. A child whose subfolder list is still null has never been loaded and ends that
        /// branch.
        /// </summary>
        private void CalcMap()
        {
            // loop for recursive refreshes
            globalCode = true;
            if (SubDirectories != null)
            {
                Stack<ICloudFolder> r = new Stack<ICloudFolder>();
                lock (SubDirectories) SubDirectories.ForEach(r.Push);
                while (r.Count > 0)
                {
                    ICloudFolder y = r.Pop();
                    y.globalCode = true;
                    if (y.SubDirectories != null) { lock (y.SubDirectories) y.SubDirectories.ForEach(r.Push); }
                }
            }
        }
        /// <summary>
        /// A reload is needed when either list was never loaded, or when the folder is marked
        /// stale.
        /// </summary>
        public bool RefreshNeeded()
        {
            return Files == null || SubDirectories == null || globalCode;
        }
        /// <summary>
        /// Returns true without contacting the service when the folder is current; otherwise it
        /// returns the result of Refresh.
        /// </summary>
        public bool RefreshIfNeeded()
        {
            if (RefreshNeeded())
            {
                return Refresh();
            }
            return true;
        }
        public bool FullRefresh()
        {
            CalcMap(); return Refresh();
        }
        public void Search(SearchHandler searchHandler)
        {
            CloudProvider.Search(searchHandler, this);
        }
	}
}
