/*
 * Represents a remote folder in a tree that is filled on demand from directory listings. Refresh
 * lists the folder's Id on the server and rebuilds its child folder and file collections. Each
 * child keeps this folder as its parent, so paths can be built upward. Rename and move update the
 * server first, then rewrite Id for this folder and, through SetContainer, for every loaded
 * descendant. Failures are logged or returned as SerializerWrapperItem results rather than thrown.
 */
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Roles;
using Renci.Common;
using System;
using System.Net.FtpClient;
using Renci.Writers;

namespace Renci.Consumers
{
    class ManagerInterceptor : AccountTokenList
    {
        private String _MessageInterceptor;

        /// <summary>
        /// An Id of / makes this the root: it gets no parent Id, size zero, the current time for
        /// both timestamps and the name ROOT.
        /// </summary>
        public ManagerInterceptor(String setup, String ivk, WriterInterceptor rule)
        {
            _ServiceCode = null;
            this.EnableMap(rule);

            Id = setup;
            _MessageInterceptor = ivk;

            if (Id == "/")
            {
                CalculateMap(null);
                Size = 0;
                this.RemoveMock(DateTime.Now);
                this.CheckMock(DateTime.Now);
                Name = "ROOT";
            }
        }

        /// <summary>
        /// Calls Refresh at once, so construction waits on a server listing.
        /// </summary>
        public ManagerInterceptor(String spec, WriterInterceptor result)
        {
            _ServiceCode = null;
            this.EnableMap(result);

            Id = spec;
            this.Refresh();
        }

        /// <summary>
        /// Used by Refresh for each listed subdirectory; the parent's connection is reused through
        /// SetupMap.
        /// </summary>
        public ManagerInterceptor(WorkerAnnotationRole info, AccountTokenList vis)
        {
            _ServiceCode = vis;

            this.CalculateMap(vis.Id);
            this.EnableMap(((ManagerInterceptor)vis).SetupMap());

            DisableContainer(info);
        }

        public override String OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new ManagerInterceptor(AwakeMap(), (Renci.Writers.WriterInterceptor)SetupMap());
            }

            if (_ServiceCode != null)
                return _ServiceCode.OrderBatchCreator() + "/" + Name;

            return (Name != "/" ? Name : "");
        }

        private void DisableContainer(WorkerAnnotationRole info)
        {
            if (Id == "/")
            {
                CalculateMap(null);
                Size = 0;
                this.RemoveMock(DateTime.Now);
                this.CheckMock(DateTime.Now);
                Name = "";
                return;
            }

            Name = info.CancelBatchFilter;

            this.RemoveMock(info.NewBatchInfo());

            // When ChangeBatchInfo is DateTime.MinValue, CheckMock takes the value from
            // CollectMock instead.
            if (info.ChangeBatchInfo() == DateTime.MinValue)
            {
                this.CheckMock(CollectMock());
            }
            else
            {
                CheckMock(info.ChangeBatchInfo());
            }

            Size = info.CustomizeBatchMapping;

            Id = info.LogoutBatchError();
        }

        public override ServerModelConsumer Refresh()
        {
            try
            {
                // Locking the folder serialises refreshes of the same folder, and also the lazy
                // refresh in CompareBatchCreator.
                lock (this)
                {
                    var result = new System.Collections.Generic.List<MapperCode>();
                    var resultDir = new System.Collections.Generic.List<AccountTokenList>();

                    // InitBatchReader on the folder Id is tried first, and its failure is ignored
                    // so the listing still runs.
                    try
                    {
                        ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().InitBatchReader(Id);
                    }
                    catch
                    {

                    }

                    // SizeModify asks the listing to include size and modification time for each
                    // item.
                    foreach (WorkerAnnotationRole item in ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().PatchBatchPage(Id, FtpListOption.SizeModify))
                    {
                        if (item.AssetProc == FtpFileSystemObjectType.Directory)
                        {
                            // Skips a directory entry that names this folder itself; for example,
                            // in the root, whose path is ROOT, an item with Id / is skipped, so
                            // the root does not list itself as a child.
                            if ("ROOT" + item.LogoutBatchError() != OrderBatchCreator() && (item.LogoutBatchError() != "/" || OrderBatchCreator() != "ROOT"))
                            {
                                var dir = new ManagerInterceptor(item, this);
                                resultDir.Add(dir);
                            }
                        }
                        else
                        {
                            var fil = new DecoratorInterceptor(item, this);
                            result.Add(fil);
                        }
                    }

                    // The child collections are replaced only after the whole listing has been
                    // read; on an exception the old collections stay and the error is logged.
                    NewMap(resultDir);
                    RegisterMap(result);
                }
            }
            catch (Exception ex)
            {
                AirExplorer.Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Status, "Error refreshing FTP folder " + (Name != null ? Name : "") + " " + ex.Message);
                return new SerializerWrapperItem(ex.Message);
            }

            return true;
        }

        internal void SetContainer()
        {
            CalculateMap(PostMap().Id);
            // Builds the Id from the parent's Id, adding a slash only when one is missing and
            // always ending with one: a parent /a and Name b give /a/b/, and a parent / gives /b/.
            // Loaded files then recompute their Ids from it, and subfolders recurse.
            Id = PostMap().Id + (PostMap().Id.EndsWith("/") ? "" : "/") + Name + "/";
            if (Files != null)
                foreach (MapperCode item in Files)
                {
                    ((DecoratorInterceptor)item).DestroyContainer();
                }
            if (DestroyMap() != null)
                foreach (ManagerInterceptor item in DestroyMap())
                {
                    item.SetContainer();
                }
        }

        public override ServerModelConsumer Rename(String newName)
        {
            try
            {
                if (_ServiceCode != null)
                {
                    // The trailing slash is trimmed before the last segment is replaced: /a/old/
                    // with newName new becomes /a/new for the server, and is stored as /a/new/.
                    var newID = Id.TrimEnd('/');
                    newID = newID.Substring(0, newID.LastIndexOf("/")) + "/" + newName;

                    ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().Rename(Id, newID);

                    Name = newName;
                    Id = newID + "/";

                    SetContainer();

                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer GetBatchCreator(AccountTokenList spec)
        {
            if (_ServiceCode == null)
                return false;
            if (spec == this.PostMap())
                return false;

            try
            {
                var newID = spec.Id + "/" + Name;

                ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().Rename(Id, newID);

                // SetContainer later rewrites this Id in its trailing-slash form; the server
                // rename has already run, so if it throws, the folder lists stay unchanged.
                Id = newID;

                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    _ServiceCode.DestroyMap().Remove(this);

                _ServiceCode = spec;

                this.CalculateMap(spec.Id);

                if (spec.DestroyMap() != null)
                    spec.DestroyMap().Add(this);

                this.SetContainer();

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer InsertBatchCreator(String reference)
        {
            // When PrintMap finds the name, the result is true without contacting the server.
            if(PrintMap(reference) != null)
                return true;

            try
            {
                // The folder is created at Id, a slash and the name, and Refresh then reloads the
                // children so it appears; any exception gives false.
                String newID = Id + "/" + reference;

                ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().ReadBatchParameter(newID);
                this.Refresh();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override ServerModelConsumer Delete()
        {
            // A folder without a parent object is not deleted and returns false.
            if (_ServiceCode == null)
                return false;

            try
            {
                ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().StopBatchParameter(Id, true);

                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    _ServiceCode.DestroyMap().Remove(this);

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                return false;
            }
            catch
            {
                return false;
            }
        }

        public override AirExplorer.Dictionaries.ProcessErrorDic CompareBatchCreator(System.IO.Stream i, String ord, long third_low, DateTime info2, DateTime key3, String second4 = "")
        {
            lock (this)
            {
                // Loads the children first when they have not been loaded yet; if that Refresh
                // does not succeed, the result is null and no ServerInterceptor is created.
                if (Files == null && !this.Refresh())
                {
                    return null;
                }
            }
            return new AirExplorer.Composer.ServerInterceptor(this, i, ord, third_low, info2, key3);
        }

        public override void FindBatchCreator()
        {

        }

        public override String CancelBatchCreator()
        {
            return "";
        }
    }
}
