using System;
using System.IO;
using System.Net;
using System.Threading;
using AirExplorer.Lists;
using Renci.Consumers;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using System.Security.Cryptography;
using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Expressions
{
    /// <summary>
    /// Opens a GET for a file's download. The URL is a suffix-based link when one is given, a
    /// separate link for .pdf names, and the default link otherwise.
    /// </summary>
    class MessageBaseExpression : ComposerUtilsInstance
    {
        private string m_ServiceParameter;
        private MapperCode m_PrototypeParameter;
        public MessageBaseExpression(MapperCode i, string cust = null)
        {
            m_PrototypeParameter = i;
            m_ServiceParameter = cust;
        }
        public override bool ViewBatchCreator(Stream task, long visamount)
        {
            bool succ = false;
            // The loop repeats only if the response is not reached. Any WebException leaves it at
            // once, so there is no retry here.
            while (!succ)
            {
                resolverPredicate = task;
                _ServerPredicate = visamount;

                repositoryPredicate = null;
                _ReponsePredicate = null;

                try
                {
                    string url;

                    if (m_ServiceParameter != null)
                    {
                        url = ((PropertyParameter)m_PrototypeParameter)._MappingParameter + m_ServiceParameter;
                    }
                    else if (m_PrototypeParameter.Name.EndsWith(".pdf"))
                    {
                        url = ((PropertyParameter)m_PrototypeParameter).m_ContextParameter;
                    }
                    else
                    {
                        url = ((PropertyParameter)m_PrototypeParameter)._RulesParameter;
                    }

                    repositoryPredicate = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                    // A positive start offset resumes the download from that byte.
                    if (_ServerPredicate > 0)
                    {
                        AuthenticationInterpreterListener.RevertSetter(_ServerPredicate, repositoryPredicate);
                    }

                    repositoryPredicate.Method = "GET";
                    repositoryPredicate.KeepAlive = true;
                    repositoryPredicate.ReadWriteTimeout = 160000;
                    repositoryPredicate.Timeout = 160000;
                    repositoryPredicate.Headers.Add("Authorization", "Bearer " + (m_PrototypeParameter.SetupMap() as StateTokenList).AccessToken);

                    _ReponsePredicate = (System.Net.HttpWebResponse)repositoryPredicate.GetResponse();

                    CountMock();
                    succ = true;
                }
                catch (WebException)
                {
                    throw;
                }
            }

            return true;
        }
    }
}
