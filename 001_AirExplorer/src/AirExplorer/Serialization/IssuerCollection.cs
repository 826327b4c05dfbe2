/*
 * Holds the shared state of one entry in a folder tree: its full path, a flag set through
 * MapTests, and its parent folder, which is passed in at construction. RateBatchCreator copies the
 * size and the two mock values from a freshly listed copy of an entry into this one, so a
 * re-listed folder keeps its existing object. Delete hands the path to a Windows shell delete
 * operation and, on success, removes the entry from its parent's cached subfolder or file list.
 */
using System;
using AirExplorer.Annotations;
using AirExplorer.Services;
using Renci.Schemes;

namespace AirExplorer.Serialization
{
    internal class IssuerCollection : ExceptionDispatcherSerializer
    {
        /// <summary>
        /// Set through MapTests; while it is true, Delete refuses to act and returns false.
        /// </summary>
        private bool reponseCollection;
        protected InitializerAttributeService _RepositoryCollection;
        /// <summary>
        /// Full path of the entry, returned by OrderBatchCreator and used as the source path of the
        /// shell delete.
        /// </summary>
        protected string connectionCollection;

        public override string OrderBatchCreator()
        {
            return connectionCollection;
        }

        public bool ChangeTests()
        {
            return reponseCollection;
        }

        public void MapTests(bool canconfig)
        {
            reponseCollection = canconfig;
        }

        public InitializerAttributeService AddTests()
        {
            return _RepositoryCollection;
        }

        public IssuerCollection(InitializerAttributeService init)
        {
            _RepositoryCollection = init;
        }

        public virtual void RateBatchCreator(IssuerCollection info)
        {
            this.Size = info.Size;
            CheckMock(info.WriteMock());
            RemoveMock(info.CollectMock());
        }

        /// <summary>
        /// Base entries cannot be renamed; InitializerAttributeService overrides this to move the
        /// folder on disk.
        /// </summary>
        internal virtual bool Rename(string p)
        {
            return false;
        }

        internal bool Delete()
        {
            // Entries flagged through MapTests, such as the special folders and drives that
            // InitializerAttributeService builds, are never deleted here.
            if (!this.ChangeTests())
            {
                try
                {
                    var sHFileOpStruct = new ConfigValueAnnotation();
                    sHFileOpStruct.identifierAdvisor = new[] { OrderBatchCreator() };
                    sHFileOpStruct._ObjectAdvisor = new[] { "" };
                    sHFileOpStruct._DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_DELETE;
                    // The operation asks for no confirmation and shows no error UI. FOF_ALLOWUNDO
                    // is added below only when the DeleteNoBin setting is off, so by default the
                    // item is sent to the Recycle Bin.
                    sHFileOpStruct.m_TokenizerAdvisor = ConfigValueAnnotation.ShellFileOperationFlags.FOF_NOCONFIRMATION | ConfigValueAnnotation.ShellFileOperationFlags.FOF_NO_CONNECTED_ELEMENTS;
                    sHFileOpStruct.m_TokenizerAdvisor |= ConfigValueAnnotation.ShellFileOperationFlags.FOF_SILENT | ConfigValueAnnotation.ShellFileOperationFlags.FOF_NOERRORUI;
                    if (!Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("DeleteNoBin"))
                    {
                        sHFileOpStruct.m_TokenizerAdvisor |= ConfigValueAnnotation.ShellFileOperationFlags.FOF_ALLOWUNDO;
                    }
                    sHFileOpStruct.singletonAdvisor = System.IntPtr.Zero;
                    var succeeded = sHFileOpStruct.LoginReader();
                    if (!succeeded)
                        return false;
                    // After a successful delete, the entry removes itself from the parent's cached
                    // list, so the view changes without a new listing of the parent.
                    if (this is InitializerAttributeService)
                    {
                        ((InitializerAttributeService)this).AddTests().ResetTests().Remove((InitializerAttributeService)this);
                    }
                    else
                    {
                        ((InfoObserverSchema)this).AddTests().Files.Remove((InfoObserverSchema)this);
                    }
                    return true;
                }
                catch
                {
                    // Any exception is reported as false instead of being passed to the caller.
                    return false;
                }
            }
            return false;
        }
    }
}
