using System.Net;
using System.IO;
using System.Web;

namespace AirExplorer.Annotations
{
    /// <summary>
    /// Opens a download stream for one cloud file, starting at a given byte position.
    /// </summary>
    class CustomerRegistry : Renci.Instances.ComposerUtilsInstance
    {
        // Fields
        private Lists.MapperCode m_DecoratorRegistry;

        // Methods
        public CustomerRegistry(Lists.MapperCode item)
        {
            this.m_DecoratorRegistry = item;
        }

        public override bool ViewBatchCreator(Stream asset, long mean_visitor)
        {
            // A position of 0 reads from the start; only a positive one adds a range to the
            // request.
            this._ServerPredicate = mean_visitor;
            this.resolverPredicate = asset;
            this.repositoryPredicate = null;
            this._ReponsePredicate = null;
            // The cast to ManagerErrorDic throws if the item's map is of another type.
            string url = "https://pcs.baidu.com/rest/2.0/pcs/file?method=download&path=" + HttpUtility.UrlEncode(this.m_DecoratorRegistry.Id) + "&access_token=" + (this.m_DecoratorRegistry.SetupMap() as Dictionaries.ManagerErrorDic).AccessToken;

            this.repositoryPredicate = (HttpWebRequest)System.Net.WebRequest.Create(url);
            if (mean_visitor > 0L)
            {
                Listeners.AuthenticationInterpreterListener.RevertSetter(mean_visitor, this.repositoryPredicate);
            }
            this.repositoryPredicate.Method = "GET";
            this.repositoryPredicate.KeepAlive = true;
            // Both timeouts are 160 seconds, so a stalled transfer fails instead of hanging.
            this.repositoryPredicate.ReadWriteTimeout = 160000;
            this.repositoryPredicate.Timeout = 160000;
            // Any HTTP error status throws from GetResponse before the stream is used.
            this._ReponsePredicate = (HttpWebResponse)this.repositoryPredicate.GetResponse();
            base.CountMock();
            return true;
        }
    }
}
