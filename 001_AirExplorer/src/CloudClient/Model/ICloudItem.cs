using System.Collections.Generic;

namespace CloudClient.Model
{
    public abstract class ICloudItem : IFileSystemItem
    {
        protected ICloudFolder _Parent = null;
        private string propertyCode = null;
        private string queueCode;
        // reference
        private ICloudProvider contextCode = null;
        public abstract CloudResult Rename(string newName);
        public abstract CloudResult Delete();
        public abstract CloudResult Move(ICloudFolder destination);
        public abstract CloudResult Copy(ICloudFolder destination);
        public abstract void OpenInWebBrowser();
        public abstract string GetShareLink();
        public string Parent_Id
        {
            get { return propertyCode; }
            protected set { propertyCode = value; }
        }
        public string Id
        {
            get { return queueCode; }
            protected set { queueCode = value; }
        }
        public ICloudFolder Parent
        {
            get { return _Parent; }
        }
        public ICloudProvider CloudProvider
        {
            get { return contextCode; }
            protected set { contextCode = value; }
        }

        public virtual System.Collections.Generic.Dictionary<string, object> GetDetails()
        {
            return null;
        }
        public virtual CustomIcons CustomIcon { get; protected set; }
        public virtual bool IsShared
        {
            get { return false; }
        }
        public virtual List<PropertiesPage> GetPropertiesPages()
        {
            return null;
        }
        /// <summary>
        /// Takes the service-side identity and state from a freshly listed entry into this existing
        /// object. Name is not copied, because entries are matched by name before this is called.
        /// </summary>
        public virtual void CopyFrom(ICloudItem ident)
        {
            this.Id = ident.Id;
            this._Parent = ident.Parent;
            Parent_Id = ident.Parent_Id;
            this.Size = ident.Size;
            UpdatedTime = ident.UpdatedTime;
            CreatedTime = ident.CreatedTime;
        }
    }
}
