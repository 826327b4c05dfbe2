using Renci.Instances;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace Renci.Consumers
{
	/// <summary>
	/// Opens a GET download of one remote file by id.
	/// </summary>
	class ProductBridge : ComposerUtilsInstance
    {
		AirExplorer.Lists.MapperCode procBridge;

		public ProductBridge(AirExplorer.Lists.MapperCode config)
        {
			procBridge = config;
		}

		/// <summary>
		/// A positive value applies a start offset to the request through RevertSetter, so a
		/// download can resume or read a range. Zero or less downloads the file from its beginning.
		/// </summary>
		public override bool ViewBatchCreator(Stream first, long max_ord)
        {
			_ServerPredicate = max_ord;
			resolverPredicate = first;
			repositoryPredicate = null;
			_ReponsePredicate = null;
			repositoryPredicate = (HttpWebRequest)HttpWebRequest.Create("https://api.hidrive.strato.com/2.1/file/?pid=" + procBridge.Id);
			repositoryPredicate.Headers.Add("Authorization", "Bearer " + ((procBridge.SetupMap() as ConfigModelConsumer).AccessToken));
            if (max_ord > 0)
            {
				AirExplorer.Listeners.AuthenticationInterpreterListener.RevertSetter(max_ord, repositoryPredicate);
			}

			repositoryPredicate.Method = "GET";
			repositoryPredicate.KeepAlive = true;
			repositoryPredicate.ReadWriteTimeout = 160000;
			repositoryPredicate.Timeout = 160000;
			// This call throws on HTTP errors, so false is never returned here.
			_ReponsePredicate = (HttpWebResponse)repositoryPredicate.GetResponse();
			
            CountMock();
            return true;
		}

	}
}
