/*
 * Represents one remote file in a folder tree, built from a directory-listing item and linked to
 * its parent folder. Its display path is built recursively from the parent. Rename, move, delete
 * and timestamp changes go to the server through the connection from SetupMap, and are then
 * mirrored in Id, Name and the parent's Files list. Operations answer true or false, or a
 * SerializerWrapperItem carrying the exception message, rather than throwing. Downloads are handed
 * to RegInterceptor.
 */
using AirExplorer.Composer;
using AirExplorer.Consumers;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Roles;
using AirExplorer.Serialization;
using Renci.Consumers;
using Renci.Instances;
using System;
using System.Net.FtpClient;
using Renci.Writers;

namespace Renci.Common
{
    class DecoratorInterceptor : MapperCode
    {
        /// <summary>
        /// Used when a parent folder lists its contents; records the parent, its Id and its
        /// connection before copying the listing fields.
        /// </summary>
        public DecoratorInterceptor(WorkerAnnotationRole spec, AccountTokenList attr)
        {
            _ServiceCode = attr;

            this.CalculateMap(attr.Id);
            this.EnableMap(attr.SetupMap());

            VerifyContainer(spec);
        }

        /// <summary>
        /// Used without a parent object; OrderBatchCreator later creates the parent from AwakeMap
        /// when that is set.
        /// </summary>
        public DecoratorInterceptor(WorkerAnnotationRole task, WriterInterceptor b)
        {
            _ServiceCode = null;

            this.EnableMap(b);
            VerifyContainer(task);
        }

        public override String OrderBatchCreator()
        {
            // Creates the parent folder lazily so the path can be assembled upward; for example, a
            // parent path docs and Name a.txt give docs/a.txt.
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new Renci.Consumers.ManagerInterceptor(AwakeMap(), (Renci.Writers.WriterInterceptor)SetupMap());
            }
            if (_ServiceCode == null)
                return (Name != "/" ? Name : "");

            return _ServiceCode.OrderBatchCreator() + "/" + Name;
        }

        private void VerifyContainer(WorkerAnnotationRole info)
        {
            Name = info.CancelBatchFilter;
            this.RemoveMock(info.NewBatchInfo());
            // When ChangeBatchInfo is DateTime.MinValue, CheckMock takes the CollectMock value
            // instead; afterwards, if CollectMock is still MinValue, RemoveMock is filled from
            // WriteMock.
            if (info.ChangeBatchInfo() == DateTime.MinValue)
            {
                this.CheckMock(CollectMock());
            }
            else
            {
                CheckMock(info.ChangeBatchInfo());
            }
            if (this.CollectMock() == DateTime.MinValue)
            {
                this.RemoveMock(this.WriteMock());
            }

            Size = info.CustomizeBatchMapping;

            Id = info.LogoutBatchError();
        }

        public override ServerModelConsumer Rename(String newName)
        {
            if (_ServiceCode == null)
                return false;

            try
            {
                String newID = Id;
                // Replaces the last path segment, so /a/b/old.txt with newName x.txt becomes
                // /a/b/x.txt; Name and Id change only after the server rename returns.
                newID = newID.Substring(0, newID.LastIndexOf("/")) + "/" + newName;

                ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().Rename(Id, newID);

                Name = newName;
                Id = newID;

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override Boolean ValidateBatchCreator(DateTime asset, DateTime b)
        {
            // MFMT is sent only when the server reports that capability; without it, or on any
            // exception, the result is false, and the second time argument is the value formatted
            // into the command.
            if (((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().UpdateBatchPage(FtpCapability.MFMT))
            {
                try
                {
                    ErrorClassComp execResult = ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().Execute("MFMT {0} {1}", b.ToString("yyyMMddHHmmss"), Id);
                    return execResult.RestartBatchInfo;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;

            try
            {
                ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().MapBatchParameter(Id);

                // The entry leaves the parent's file list only after the server delete returns.
                if (_ServiceCode != null && _ServiceCode.Files != null)
                    _ServiceCode.Files.Remove(this);

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer GetBatchCreator(AccountTokenList setup)
        {
            if (_ServiceCode == null)
                return false;

            // Moving into the current parent is refused with false.
            if (setup == this.PostMap())
                return false;

            try
            {
                // The new Id is the destination Id, a slash and Name; the server rename runs
                // first, so if it throws, neither Id nor either parent's list changes.
                String newID = setup.Id + "/" + Name;

                ((Renci.Writers.WriterInterceptor)SetupMap()).CustomizeContainer().Rename(Id, newID);

                Id = newID;

                if (_ServiceCode != null && _ServiceCode.Files != null)
                    _ServiceCode.Files.Remove(this);

                _ServiceCode = setup;

                this.CalculateMap(setup.Id);

                if (setup.Files != null)
                    setup.Files.Add(this);

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            return false;
        }

        /// <summary>
        /// Each call returns a new RegInterceptor bound to this entry.
        /// </summary>
        public override StatusPredicate WriteBatchCreator(ref string asset)
        {
            return new RegInterceptor(this);
        }

        public override byte[] SelectBatchCreator()
        {
            return null;
        }

        public override void FindBatchCreator()
        {

        }

        public override String VisitBatchCreator()
        {
            return "";
        }

        public override string CancelBatchCreator()
        {
            return "";
        }

        /// <summary>
        /// Called from ManagerInterceptor.SetContainer after the parent's Id has been rewritten
        /// with a trailing slash, so appending Name directly gives a well-formed path.
        /// </summary>
        internal void DestroyContainer()
        {
            CalculateMap(PostMap().Id);
            Id = PostMap().Id + Name;
        }
    }
}
