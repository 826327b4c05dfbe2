/*
 * Models a folder node for an explorer tree. Each node loads its subfolders and files only when
 * they are first asked for, and Refresh rebuilds both. The subfolders depend on the node's path.
 * The desktop root gets virtual children for the special folders. The computer node lists logical
 * drives. The path "\\" lists network hosts, and a host path such as "\\server" lists its shares.
 * Any other path lists its real subdirectories. A directory listing is merged into the existing
 * child list by VisitTests, so child objects that still exist keep their identity. Nodes also
 * resolve their icon, rename themselves, create subfolders, walk their subtree breadth-first, and
 * add children by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using AirExplorer.Containers;
using AirExplorer.Expressions;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Serialization;
using Renci.Instances;
using Renci.Schemes;
using Environment = System.Environment;
using Image = System.Drawing.Image;

namespace AirExplorer.Services
{
    internal class InitializerAttributeService : IssuerCollection
    {
        /// <summary>
        /// Two folder identifiers that are not named members of Environment.SpecialFolder; they
        /// choose the network branch and the extra branch in the special-folder constructor.
        /// </summary>
        private const Environment.SpecialFolder NetworkFolder = (Environment.SpecialFolder)18;
        private const Environment.SpecialFolder ExtraFolder = (Environment.SpecialFolder)99;

        /// <summary>
        /// Subfolder children. Null means not loaded yet; ResetTests fills it on first use.
        /// </summary>
        private List<InitializerAttributeService> _SpecificationCollection;

        /// <summary>
        /// File children. Null means not loaded yet; the Files getter fills it on first use.
        /// </summary>
        private List<InfoObserverSchema> _ItemCollection;
        /// <summary>
        /// Cached icon; it stays null until ServiceExpressionContainer finds an icon index for this
        /// node.
        /// </summary>
        private ImageSource _BroadcasterCollection;

        public List<InitializerAttributeService> ResetTests()
        {
            if (this._SpecificationCollection == null)
                this.AwakeTests();
            return this._SpecificationCollection;
        }

        public List<InfoObserverSchema> Files
        {
            get
            {
                if (this._ItemCollection == null)
                    this.CalculateTests();
                return this._ItemCollection;
            }
        }

        /// <summary>
        /// Builds a display path from the Name of each ancestor, joined by backslashes. For
        /// example, a root named "Desktop" with a child named "Docs" gives "Desktop\Docs".
        /// </summary>
        public string OrderTests()
        {
            if (AddTests() != null)
                return _RepositoryCollection.OrderTests() + "\\" + Name;
            return Name;
        }

        public InitializerAttributeService(string reference, InitializerAttributeService ord) : base(ord)
        {
            // Drops one backslash when the path starts with three, so "\\\server" becomes
            // "\\server".
            if (reference.StartsWith(@"\\\"))
                reference = reference.Substring(1);
            this._RepositoryCollection = ord;
            this.connectionCollection = reference;
            // Name is the text after the last backslash. For example, "C:\Users\a" gives "a", and
            // "C:\" gives an empty name, which the drive listing then overwrites.
            this.Name = OrderBatchCreator().Substring(OrderBatchCreator().LastIndexOf('\\') + 1);
        }

        public InitializerAttributeService(Environment.SpecialFolder setup, InitializerAttributeService ivk)
            : base(ivk)
        {
            // Each branch sets the display name, marks the node through MapTests so Delete rejects
            // it, and stores the path. Only the desktop and computer nodes fill their children at
            // once. A value that matches no branch leaves the path and name unset.
            if (setup == Environment.SpecialFolder.DesktopDirectory)
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                Name = StatusBaseExpression.ConcatFilter(Environment.SpecialFolder.DesktopDirectory);
                MapTests(true);
                this.connectionCollection = path;
                AwakeTests();
            }
            else if (setup == Environment.SpecialFolder.Personal)
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Name = StatusBaseExpression.ConcatFilter(Environment.SpecialFolder.Personal);
                MapTests(true);
                this.connectionCollection = path;
            }
            else if (setup == Environment.SpecialFolder.MyPictures)
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                Name = StatusBaseExpression.ConcatFilter(Environment.SpecialFolder.MyPictures);
                MapTests(true);
                this.connectionCollection = path;
            }
            else if (setup == Environment.SpecialFolder.MyMusic)
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                Name = StatusBaseExpression.ConcatFilter(Environment.SpecialFolder.MyMusic);
                MapTests(true);
                this.connectionCollection = path;
            }
            else if (setup == NetworkFolder)
            {
                Name = StatusBaseExpression.ConcatFilter(NetworkFolder);
                var path = @"\\";
                MapTests(true);
                this.connectionCollection = path;
            }
            else if (setup == Environment.SpecialFolder.MyComputer)
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                Name = StatusBaseExpression.ConcatFilter(Environment.SpecialFolder.MyComputer);
                MapTests(true);
                this.connectionCollection = path;
                AwakeTests();
            }
            else if (setup == ExtraFolder)
            {
                var path = StatusBaseExpression.LoginFilter();
                // The extra folder is set up only when LoginFilter returns a path. Otherwise the
                // node is left unflagged and has no path.
                if (!string.IsNullOrEmpty(path))
                {
                    Name = StatusBaseExpression.ConcatFilter(ExtraFolder);
                    MapTests(true);
                    this.connectionCollection = path;
                }
            }
        }

        /// <summary>
        /// Merges a new listing into the current children. Each existing child whose Name appears
        /// in the new list takes its data from the new copy through RateBatchCreator. Children with
        /// no match are removed, and unmatched new entries are appended. For example, old [A, B]
        /// and new [B', C] give [B (updated from B'), C].
        /// </summary>
        private void VisitTests(List<InitializerAttributeService> first)
        {
            if (this._SpecificationCollection == null)
            {
                this._SpecificationCollection = first;
                return;
            }
            var destinationCollection = new List<InitializerAttributeService>();
            lock (this._SpecificationCollection)
            {
                foreach (var source in this._SpecificationCollection)
                {
                    var globalDescriptor = source;
                    var destination = (first as IEnumerable<InitializerAttributeService>).FirstOrDefault(f => f.Name == globalDescriptor.Name);
                    if (destination == null)
                        destinationCollection.Add(globalDescriptor);
                    else
                        globalDescriptor.RateBatchCreator(destination);
                    // Matched entries are taken out of the new list so that only truly new ones
                    // are left for AddRange. Removing a null when nothing matched changes nothing.
                    first.Remove(destination);
                }
                foreach (var destination in destinationCollection)
                    this._SpecificationCollection.Remove(destination);
                this._SpecificationCollection.AddRange(first);
            }
        }

        /// <summary>
        /// Fills the subfolder list under a lock on the node. isdelete stays true only for nodes
        /// that need a real directory listing; the drive, host and share branches set it false
        /// because they assign the list directly.
        /// </summary>
        private void AwakeTests(bool isident = false)
        {
            try
            {
                lock (this)
                {
                    var descriptors = new List<InitializerAttributeService>();
                    var isdelete = true;
                    if (ChangeTests())
                    {
                        if (OrderBatchCreator() == Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))
                        {
                            // The desktop resets its children to an empty list first. VisitTests
                            // then appends every descriptor, so the virtual folders are followed
                            // by the desktop's real subdirectories, and each refresh builds new
                            // child objects.
                            this._SpecificationCollection = new List<InitializerAttributeService>();
                            var destination1 = new InitializerAttributeService(Environment.SpecialFolder.Personal, this);
                            descriptors.Add(destination1);
                            var destination2 = new InitializerAttributeService(Environment.SpecialFolder.MyPictures, this);
                            descriptors.Add(destination2);
                            var destination3 = new InitializerAttributeService(Environment.SpecialFolder.MyMusic, this);
                            descriptors.Add(destination3);
                            var destination4 = new InitializerAttributeService(Environment.SpecialFolder.MyComputer, this);
                            descriptors.Add(destination4);
                            var destination5 = new InitializerAttributeService(NetworkFolder, this);
                            descriptors.Add(destination5);
                            // The extra folder is added only when the OS major version is 6 or
                            // higher.
                            if (System.Environment.OSVersion.Version.Major >= 6)
                            {
                                var destination6 = new InitializerAttributeService(ExtraFolder, this);
                                descriptors.Add(destination6);
                            }
                        }
                        else if (OrderBatchCreator() == Environment.GetFolderPath(Environment.SpecialFolder.MyComputer))
                        {
                            this._SpecificationCollection = new List<InitializerAttributeService>();
                            foreach (var str in Environment.GetLogicalDrives())
                            {
                                var destination = new InitializerAttributeService(str, this);
                                destination.Name = StatusBaseExpression.PushFilter(str);
                                destination.MapTests(true);
                                this._SpecificationCollection.Add(destination);
                            }
                            // Drive nodes are flagged through MapTests, so Delete rejects them.
                            isdelete = false;
                        }
                        else
                        {
                            if (OrderBatchCreator() == @"\\")
                            {
                                foreach (var destination in StubObject.ComputeFilter())
                                {
                                    var destination1 = new InitializerAttributeService("\\\\" + destination, this);
                                    destination1.MapTests(true);
                                    descriptors.Add(destination1);
                                }
                                this._SpecificationCollection = descriptors;
                                isdelete = false;
                            }
                            else
                            {
                                // Matches two backslashes followed by a name that contains no
                                // further backslash, such as "\\server" but not "\\server\share".
                                // Such a path lists its shares instead of its directories.
                                if (Regex.IsMatch(OrderBatchCreator(), @"^\\\\[^\\]+$"))
                                {
                                    var enumerable =
                                        AdapterBaseExpression.OrderFilter(OrderBatchCreator());
                                    foreach (var descriptor in enumerable)
                                    {
                                        // A share is kept only when ReflectFilter returns 0 and
                                        // its name does not end with "$".
                                        if ((int)descriptor.ReflectFilter() == 0 &&
                                            !(descriptor).Root.FullName.EndsWith("$"))
                                        {
                                            var initializerAttributeService =
                                                new InitializerAttributeService((descriptor).Root.FullName, this);
                                            descriptors.Add(initializerAttributeService);
                                        }
                                    }

                                    this._SpecificationCollection = descriptors;
                                    isdelete = false;
                                }
                            }
                        }
                    }
                    if (isdelete)
                    {
                        var directoryInfo = new System.IO.DirectoryInfo(OrderBatchCreator());
                        IEnumerable<System.IO.DirectoryInfo> directoryInfos;
                        // Hidden directories are skipped unless the ShowHiddenFiles setting is on;
                        // that setting defaults to false.
                        if (Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer
                            .CheckAuthentication("ShowHiddenFiles", false))
                            directoryInfos = directoryInfo.GetDirectories();
                        else
                            directoryInfos =
                                directoryInfo.GetDirectories().Where(x => (x.Attributes &
                                                                           System.IO.FileAttributes
                                                                               .Hidden) == 0);
                        if (directoryInfos != null)
                            foreach (var destination2 in directoryInfos)
                            {
                                var destination = new InitializerAttributeService(destination2.FullName, this);
                                // Each child takes a value computed from its DirectoryInfo before
                                // VisitTests compares it with any existing child of the same Name.
                                destination.CheckMock(DirectoryInfoExtensions.AwakeStub(destination2));
                                descriptors.Add(destination);
                            }
                        this.VisitTests(descriptors);
                    }
                }
            }
            catch (Exception ex)
            {
                BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Detailed,
                    "RefreshLocalFolder", FacadeIdentifier.DeleteIndexer(CloudClient.TaskState.Error), ex.Message,
                    OrderBatchCreator(),
                    null);
                // On failure, the node is left with an empty child list so later calls do not
                // retry the load. The error reaches the caller only when isident is true, which is
                // the case when Refresh is called with mustThrow.
                _SpecificationCollection = new List<InitializerAttributeService>();
                if (isident)
                    throw;
            }
        }

        /// <summary>
        /// Lists the files of the node's path into _ItemCollection. A node with no path, or the
        /// network root "\\", gets an empty list without touching the disk.
        /// </summary>
        private void CalculateTests(bool isparam = false)
        {
            if (!string.IsNullOrEmpty(OrderBatchCreator()) && !(OrderBatchCreator() == @"\\"))
                try
                {
                    lock (this)
                    {
                        var localDirectoryReferenceList = new List<InfoObserverSchema>();
                        var directoryInfo = new System.IO.DirectoryInfo(OrderBatchCreator());
                        IEnumerable<System.IO.FileInfo> fileInfos;
                        if (Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer
                            .CheckAuthentication("ShowHiddenFiles", false))
                            fileInfos = directoryInfo.GetFiles();
                        else
                            fileInfos = directoryInfo.GetFiles()
                                .Where(x => (x.Attributes & System.IO.FileAttributes
                                    .Hidden) == 0);

                        foreach (var destination in fileInfos)
                        {
                            var localDirectoryReference = new InfoObserverSchema(this, destination);
                            localDirectoryReferenceList.Add(localDirectoryReference);
                        }
                        this._ItemCollection = localDirectoryReferenceList;
                    }
                }
                catch (Exception ex)
                {
                    // Failures on a bare host path such as "\\server" are not logged, because that
                    // path cannot be listed as a directory.
                    if (!Regex.IsMatch(OrderBatchCreator(), @"^\\\\[^\\]+$"))
                        BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Detailed,
                            "RefreshLocalFolder", FacadeIdentifier.DeleteIndexer(CloudClient.TaskState.Error),
                            ex.Message, OrderBatchCreator(), null);
                    this._ItemCollection = new List<InfoObserverSchema>();
                    if (isparam)
                    {
                        // When the caller asked for errors, the subfolder list is also cleared
                        // before the exception is rethrown.
                        this._SpecificationCollection = new List<InitializerAttributeService>();
                        throw;
                    }
                }
            else
                this._ItemCollection = new List<InfoObserverSchema>();
        }

        public ImageSource ImageSrc
        {
            get
            {
                if (this._BroadcasterCollection == null)
                {
                    var expressionContainer = new ServiceExpressionContainer(CloudClient.ThumbSize.Small);
                    int index;
                    // A negative index means no icon was found. The field stays null, so the
                    // lookup runs again on the next access.
                    if ((index = expressionContainer.OrderIndexer(this)) >= 0)
                    {
                        Image image = expressionContainer.proxyIdentifier.Images[index];
                        expressionContainer.Dispose();
                        var bitmap1 = (System.Drawing.Bitmap) image;
                        _BroadcasterCollection = GetterInterpreterListener.StopStub(bitmap1);
                    }
                }
                return _BroadcasterCollection;
            }
        }

        internal override bool Rename(string p)
        {
            try
            {
                var directoryInfo = new System.IO.DirectoryInfo(OrderBatchCreator());
                // The new name is placed next to the current folder under the same parent. A root
                // folder has no parent, so the rename fails and returns false.
                var destFileName = System.IO.Path.Combine(directoryInfo.Parent.FullName, p);
                directoryInfo.MoveTo(destFileName);
                // The stored path and name are updated only after MoveTo succeeds.
                connectionCollection = destFileName;
                Name = p;
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool StopTests(string folderName)
        {
            try
            {
                var directoryInfo = new System.IO.DirectoryInfo(OrderBatchCreator());
                // The new folder is not added to the child list here; it appears after the next
                // Refresh.
                directoryInfo.CreateSubdirectory(folderName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal void Refresh(bool mustThrow = false)
        {
            // Files are cleared and reloaded first, then subfolders. With mustThrow set, a
            // file-listing error is rethrown before the subfolders are reloaded.
            _ItemCollection = null;
            CalculateTests(mustThrow);
            AwakeTests(mustThrow);
        }

        public InitializerAttributeService StartTests(string key)
        {
            // Returns the first child whose Name equals the key, or null if there is none. It
            // loads the children if they are not loaded yet.
            foreach (var path in this.ResetTests())
            {
                if (path.Name == key)
                    return path;
            }
            return null;
        }

        /// <summary>
        /// Walks the subtree breadth-first, refreshing each folder and queuing its children, while
        /// writing each visited path into param. If visitor is true on entry, it returns true at
        /// once with param set to this node's path. Otherwise it visits the whole subtree and
        /// returns false, leaving the last visited path in param.
        /// </summary>
        public bool ManageTests(ref string param, ref bool visitor)
        {
            var queue = new Queue<InitializerAttributeService>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                var directory = queue.Dequeue();
                param = directory.OrderBatchCreator();
                if (!visitor)
                {
                    directory.Refresh();
                    foreach (var directory1 in directory.ResetTests())
                        queue.Enqueue(directory1);
                    continue;
                }
                return true;
            }
            return false;
        }

        public void PostTests(string value, bool iscust)
        {
            // Creating an empty list first keeps StartTests from loading the children from disk.
            if (_SpecificationCollection == null)
                this._SpecificationCollection = new List<InitializerAttributeService>();
            if (this.StartTests(value) == null)
            {
                // The child path is this node's path with the value appended and no separator
                // inserted, so this node's path must already end with a backslash.
                var directory = new InitializerAttributeService(this.OrderBatchCreator() + value, this);
                directory.MapTests(iscust);
                this._SpecificationCollection.Add(directory);
            }
        }
    }
}
