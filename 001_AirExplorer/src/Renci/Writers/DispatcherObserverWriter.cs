using System.IO;
using System.Net;

using AirExplorer.Lists;
using AirExplorer.Listeners;

namespace Renci.Writers
{
	/// <summary>
	/// Downloads the content of an item.
	/// </summary>
	internal class DispatcherObserverWriter : Renci.Instances.ComposerUtilsInstance
	{
		private MapperCode _MessageParameter;

		public DispatcherObserverWriter(MapperCode key)
		{
			_MessageParameter = key;
		}

		public override bool ViewBatchCreator(Stream last, long caller_Y)
		{
			// Records the start offset so CountMock and the stream logic can account for resumed
			// bytes.
			_ServerPredicate = caller_Y;

			resolverPredicate = last;
			repositoryPredicate = null;
			_ReponsePredicate = null;
			
			// Request the item's download address
			string requestUri = (_MessageParameter as Renci.Instances.ThreadUtilsInstance).VisitBatchCreator();

			// Access the file
			repositoryPredicate = (HttpWebRequest)WebRequest.Create(requestUri);

			// Resume from the given position
			if (caller_Y > 0)
			{
				// Only a positive offset adds a range header; zero downloads the whole file.
				AuthenticationInterpreterListener.RevertSetter(caller_Y, repositoryPredicate);
			}

			repositoryPredicate.Method = "GET";
			repositoryPredicate.KeepAlive = true;
			// Both timeouts are 160000 ms, about 2.7 minutes, to allow for slow archive
			// generation.
			repositoryPredicate.ReadWriteTimeout = 160000;
			repositoryPredicate.Timeout = 160000;

			// Get the response
			_ReponsePredicate = (HttpWebResponse)repositoryPredicate.GetResponse();
			
			CountMock();
			return true;
		}
	}
}
