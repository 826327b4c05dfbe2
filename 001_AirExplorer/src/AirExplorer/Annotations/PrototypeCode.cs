using System.Collections.Generic;
using AirExplorer.Lists;
using AirExplorer.Roles;
using CloudClient.Model;
using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Annotations
{
    public abstract class PrototypeCode : Serialization.ExceptionDispatcherSerializer
    {
        protected AccountTokenList _ServiceCode = null;
        private string propertyCode = null;
        private string queueCode;
        // reference
        private MappingCode contextCode = null;
        private string m_RulesCode = null;
        public abstract Renci.Consumers.ServerModelConsumer Rename(string newName);
        public abstract Renci.Consumers.ServerModelConsumer Delete();
        public abstract Renci.Consumers.ServerModelConsumer GetBatchCreator(AccountTokenList param);
        public abstract Renci.Consumers.ServerModelConsumer Copy(AccountTokenList destination);
        public abstract void FindBatchCreator();
        public abstract string CancelBatchCreator();
        [System.Runtime.CompilerServices.SpecialName]
        public string AwakeMap()
        {
            return propertyCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void CalculateMap(string i)
        {
            propertyCode = i;
        }
        public string Id
        {
            get { return queueCode; }
            protected set { queueCode = value; }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public AccountTokenList PostMap()
        {
            return _ServiceCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public MappingCode SetupMap()
        {
            return contextCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void EnableMap(MappingCode asset)
        {
            contextCode = asset;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string ConnectMap()
        {
            return m_RulesCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void InvokeMap(string value)
        {
            m_RulesCode = value;
        }

        public virtual System.Collections.Generic.Dictionary<string, object> InsertBatchDescriptor()
        {
            return null;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public virtual CustomIcons InstantiateBatchInfo()
        {
            return CustomIcons.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void InterruptBatchInfo(CustomIcons ident)
        {
        }
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string CalculateBatchDescriptor()
        {
            return null;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void CalculateBatchProxy(string last)
        {

        }
        public virtual List<Renci.Instances.VisitorUtilsInstance> PopBatchDescriptor()
        {
            return null;
        }
        /// <summary>
        /// Takes the service-side identity and state from a freshly listed entry into this existing
        /// object. Name is not copied, because entries are matched by name before this is called.
        /// </summary>
        public virtual void RateBatchCreator(PrototypeCode ident)
        {
            this.Id = ident.Id;
            this._ServiceCode = ident.PostMap();
            CalculateMap(ident.AwakeMap());
            this.Size = ident.Size;
            CheckMock(ident.WriteMock());
            RemoveMock(ident.CollectMock());
        }
        /// <summary>
        /// Recognises an encrypted entry name and stores the decoded name through InvokeMap. The
        /// name is returned to Base64 form by turning "_" back into "+" and "-" back into "/", and
        /// by stripping the extension. An empty key, another extension, or a wrong key all give
        /// false.
        /// </summary>
        public bool VisitMap(string var1)
        {
            if (!string.IsNullOrEmpty(var1))
            {
                if (Name.EndsWith(".cloudencoded2") || Name.EndsWith(".cl2"))
                {
                    string folderName = FieldAdvisor.PopReader(Name.Replace("_", "+").Replace("-", "/").Replace(".cloudencoded2", "").Replace(".cl2", ""), var1, false);
                    // if the key is right, there seems to be a suffix
                    if (folderName.EndsWith("-vrfy-"))
                    {
                        // Strips the 6-character "-vrfy-" marker, so "docs-vrfy-" becomes "docs".
                        folderName = folderName.Remove(folderName.Length - 6);
                        InvokeMap(folderName);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Renames through a temporary folder in the same parent. The item is copied into that
        /// folder, the copy is renamed there and moved back to the parent, and the parent is then
        /// refreshed. The temporary folder is deleted in the finally block, even when a step fails.
        /// </summary>
        public virtual Renci.Consumers.ServerModelConsumer DisableBatchDescriptor()
        {
            // An entry with no parent has nowhere to hold the temporary folder.
            if (_ServiceCode == null)
            {
                // perhaps it's already at root
                return false;
            }
            lock (_ServiceCode)
            {
                string str;
                // refresh for trees
                if (this is AccountTokenList x)
                {
                    if (x.Files == null || x.DestroyMap() == null) { x.Refresh(); }
                    str = Listeners.FacadeIdentifier.CollectIndexer(_ServiceCode, Name);
                }
                else
                {
                    str = Listeners.FacadeIdentifier.RemoveIndexer(_ServiceCode, Name);
                }
                int pos = 1; string temp_name;
                // Finds a free temporary name: with a name hash of -4711 the candidates are
                // "_tmp47111", "_tmp47112" and so on, until one is not present in the parent.
                while (_ServiceCode.SearchMap((temp_name = "_tmp" + this.Name.GetHashCode().ToString().Replace("-", "")) + pos)) { pos++; }
                temp_name += pos;
                if ((bool)(_ServiceCode.InsertBatchCreator(temp_name)))
                {
                    AccountTokenList r_path = _ServiceCode.PrintMap(temp_name);
                    try
                    {
                        if (!((bool)Copy(r_path)))
                        {
                            return false;
                        }
                        PrototypeCode des;
                        if (this is MapperCode)
                        {
                            des = r_path.InitMap(this.Name);
                        }
                        else
                        {
                            des = r_path.PrintMap(this.Name);
                        }
                        if (!((bool)des.Rename(str)))
                        {
                            return false;
                        }
                        if (!((bool)des.GetBatchCreator(_ServiceCode)))
                        {
                            return false;
                        }
                        return _ServiceCode.Refresh();
                    }
                    finally
                    {
                        r_path.Delete();
                    }
                }
            }
            return false;
        }
    }
}
