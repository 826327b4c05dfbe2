using System;
using System.IO;
using System.Net;
using System.Web;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using Renci.Instances;

namespace AirExplorer.Composer
{
    /// <summary>
    /// Download stream for one Naver file.
    /// </summary>
    internal class RepositoryRole : ComposerUtilsInstance
    {
        private MapperCode connectionRole;

        public RepositoryRole(MapperCode setup)
        {
            connectionRole = setup;
        }

        /// <summary>
        /// Opens the GET. On a 401 it refreshes the session and tries again, up to 3 attempts in
        /// total. Any other WebException is rethrown.
        /// </summary>
        public override bool ViewBatchCreator(Stream task, long mapID)
        {
            bool result = false;
            int retries = 0;
            do
            {
                _ServerPredicate = mapID;
                resolverPredicate = task;
                repositoryPredicate = null;
                _ReponsePredicate = null;
                try
                {
                    // The leading "/" of the Id path is removed because the host already ends in
                    // "/".
                    repositoryPredicate = (HttpWebRequest)WebRequest.Create("https://files.cloud.naver.com/" + connectionRole.Id.Substring(1) + "?" + ((TagRole)connectionRole.SetupMap()).MoveOrder() + "&attachment=2&NDriveSvcType=" + HttpUtility.UrlEncode("NHN/ND-WEB Ver"));
                    ((TagRole)connectionRole.SetupMap()).InterruptOrder(repositoryPredicate);
                    // A non-zero mapID is passed on as the resume offset, so 0 downloads the whole
                    // file.
                    if (mapID > 0L)
                    {
                        AuthenticationInterpreterListener.RevertSetter(mapID, repositoryPredicate);
                    }
                    repositoryPredicate.Method = "GET";
                    repositoryPredicate.KeepAlive = true;
                    repositoryPredicate.ReadWriteTimeout = 160000;
                    repositoryPredicate.Timeout = 160000;
                    _ReponsePredicate = (HttpWebResponse)repositoryPredicate.GetResponse();
                    CountMock();
                    result = true;
                }
                catch (WebException ex)
                {
                    // The 401 is detected by searching the exception message text, not by reading
                    // the status code.
                    if (!ex.Message.Contains("401"))
                    {
                        throw;
                    }
                    retries++;
                    result = false;
                    ((TagRole)connectionRole.SetupMap()).SortOrder();
                }
            }
            while (!result && retries < 3);
            return result;
        }
    }
}
