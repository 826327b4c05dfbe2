using AirExplorer.Composer;
using AirExplorer.Expressions;
using AirExplorer.Lists;
using Renci.Instances;
using System.IO;
using System.Net;

namespace Renci.Common
{
    /// <summary>
    /// Download source that streams a drive file from its download URL.
    /// </summary>
    class ConfigurationRule : ComposerUtilsInstance
    {
        private MapperCode _EventRule;
        private ClassClassComp consumerRule;

        public ConfigurationRule(MapperCode def, ClassClassComp attr)
        {
            this._EventRule = def;
            this.consumerRule = attr;
        }

        public override bool ViewBatchCreator(Stream key, long remove_CONTAt)
        {
            this.resolverPredicate = key;
            this._ServerPredicate = remove_CONTAt;
            this.repositoryPredicate = null;
            this._ReponsePredicate = null;
            try
            {
                this.repositoryPredicate = (HttpWebRequest)HttpWebRequest.Create(((AirExplorer.Licensing.DefinitionTokenLicense)this.consumerRule).InterruptProperty());
                // A positive offset resumes the download partway through instead of starting at
                // byte 0.
                if (this._ServerPredicate > 0)
                {
                    AirExplorer.Listeners.AuthenticationInterpreterListener.RevertSetter((long)this._ServerPredicate, (HttpWebRequest)this.repositoryPredicate);
                }
                this.repositoryPredicate.Method = "GET";
                this.repositoryPredicate.KeepAlive = true;
                this.repositoryPredicate.ReadWriteTimeout = 160000;
                this.repositoryPredicate.Timeout = 160000;
                this.repositoryPredicate.Headers.Add("Authorization", "Bearer " + (_EventRule.SetupMap() as FieldRule).AccessToken);
                this._ReponsePredicate = (HttpWebResponse)this.repositoryPredicate.GetResponse();
                this.CountMock();
            }
            catch (WebException ex)
            {
                // Web errors are rethrown as converted exceptions so the caller sees the server's
                // message; any other failure just returns false.
                throw FieldRule.FlushProperty(ex);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
