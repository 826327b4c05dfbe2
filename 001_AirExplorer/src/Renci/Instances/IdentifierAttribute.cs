using System.IO;
using System.Net;
using AirExplorer.Lists;

namespace Renci.Instances
{
    /// <summary>
    /// Download source for one item, reading it by GET from the account server plus the item Id.
    /// </summary>
    internal class IdentifierAttribute : ComposerUtilsInstance
    {
        private MapperCode _item;

        public IdentifierAttribute(MapperCode item)
            : base()
        {
            _item = item;
        }

        /// <summary>
        /// Starts the download at position; the request is sent and the response taken before
        /// returning, so failures surface here.
        /// </summary>
        public override bool ViewBatchCreator(Stream stream, long position)
        {
            _ServerPredicate = position;
            resolverPredicate = stream;
            repositoryPredicate = null;
            _ReponsePredicate = null;

            try
            {
                repositoryPredicate = (HttpWebRequest) WebRequest.Create(_item.SetupMap().Server + _item.Id);
                repositoryPredicate.Credentials = _item.SetupMap().TestWrapper();

                // A nonzero position is handed on with the request so the transfer can resume from
                // that offset.
                if (position > 0) AirExplorer.Listeners.AuthenticationInterpreterListener.RevertSetter(position, repositoryPredicate);
                repositoryPredicate.Method = "GET";
                repositoryPredicate.KeepAlive = true;

                // Both timeouts are 160000 ms, 160 seconds, so large or slow transfers are not cut
                // off early.
                repositoryPredicate.ReadWriteTimeout = 160000;
                repositoryPredicate.Timeout = 160000;

                _ReponsePredicate = (HttpWebResponse) repositoryPredicate.GetResponse();
                CountMock();
            }
            catch (WebException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return true;
        }
    }
}
