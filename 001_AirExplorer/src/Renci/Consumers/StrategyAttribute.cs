/*
 * Connects an account whose WebDAV address is not typed by the user but looked up after login from
 * a REST user endpoint, and reports storage quota from a second endpoint. Login stores the typed
 * credentials, then CalculateWrapper fetches the WebDAV URL, node host and user name.
 * PopBatchCreator then uses that node host to read quota and used space, at most once per two
 * minutes. CallBatchCreator repeats the lookup before each base connection, and StopWrapper moves
 * stored settings from a fixed prefix to keys under this account's Name before the base creator
 * runs.
 */
using AirExplorer.Services;
using AirExplorer.Roles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AirExplorer.Annotations;
using AirExplorer.Configuration;
using AirExplorer.Items;
using AirExplorer.Listeners;
using CloudClient.Model;
using CloudClient.Properties;

namespace Renci.Consumers
{
    class StrategyAttribute : AttrAttributeService
    {
        /// <summary>
        /// Host taken from the user endpoint's "node" field; the quota URL is built from it, so
        /// until CalculateWrapper succeeds that URL has no host and the request ends in the catch.
        /// </summary>
        string codeAttribute;

        /// <summary>
        /// Time of the last quota attempt; starting at MinValue makes the first call always go to
        /// the server.
        /// </summary>
        DateTime _TemplateAttribute = DateTime.MinValue;

        public StrategyAttribute()
        {
            Name = "InfiniCLOUD";
            TestMap(Resources.favicon_infinicloud);
            DeleteMap(Resources.favicon_32_infinicloud);
            GetMap(Resources.favicon_48_infinicloud);

            algoAttribute = false;

            ComputeMap(MappingCode.CloudTypes.Personal);
        }

        public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate param, bool iscust = true)
        {
            // Moves settings saved under the fixed prefix to keys under Name before the base call
            // runs.
            StopWrapper(param);
            return base.CustomizeBatchCreator(param, iscust);
        }

        bool CalculateWrapper()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = TestWrapper();
                    client.Headers.Add(HttpRequestHeader.UserAgent, AuthenticationInterpreterListener.InitProducer() + "-" + AuthenticationInterpreterListener.Version);
                    client.Headers.Add("X-TeraCLOUD-API-KEY", "YOUR_TERACLOUD_API_KEY");
                    var response = client.DownloadString("https://api.teracloud.jp/v2/api/ba/user");

                    // The JSON reply is read as a loose dictionary; a missing key or a non-string
                    // value throws, and the catch turns that into false.
                    Dictionary<string, object> info = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    this.Server = (string)info["webdav_url"];
                    // Server is kept without a trailing slash: a value ending in "/dav/" becomes
                    // one ending in "/dav".
                    if (Server.EndsWith("/"))
                    {
                        Server = Server.Substring(0, Server.Length - 1);
                    }

                    this.codeAttribute = (string)info["node"];

                    
                    Uri serverUri = new Uri(Server);
                    EnableWrapper(serverUri.AbsolutePath);

                    this._SystemAttribute = (string)info["user"];
                    
                    // Quota is read straight away, but its result is ignored, so a quota failure
                    // does not fail the lookup.
                    PopBatchCreator();
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public override bool PopBatchCreator()
        {
            try
            {
                // A call within two minutes of the last attempt returns true with no request,
                // leaving Quota and Available as they were.
                if (DateTime.Now - _TemplateAttribute < new TimeSpan(0,2,0))
                {
                    return true;
                }

                // The timestamp is set before the request, so a failed attempt also blocks retries
                // for two minutes.
                _TemplateAttribute = DateTime.Now;

                using (WebClient client = new WebClient())
                {
                    client.Credentials = TestWrapper();
                    client.Headers.Add(HttpRequestHeader.UserAgent, AuthenticationInterpreterListener.InitProducer() + "-" + AuthenticationInterpreterListener.Version);
                    client.Headers.Add("X-TeraCLOUD-API-KEY", "YOUR_TERACLOUD_API_KEY");
                    var response = client.DownloadString("https://" + codeAttribute + "/v2/api/ba/dataset/(capacity)");

                    Dictionary<string, object> info = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    // The figures sit two levels down, under "dataset" and then "__ROOT__"; each
                    // cast throws if the reply has another shape.
                    info = (Dictionary<string, object>)info["dataset"];
                    info = (Dictionary<string, object>)info["__ROOT__"];

                    Quota = long.Parse(info["quota"].ToString());
                    long used = long.Parse(info["used"].ToString());
                    // Used space above quota is clamped: quota 100 and used 120 give Available 0,
                    // not -20.
                    Available = Math.Max((long)0, Quota - used);

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        protected override bool CallBatchCreator()
        {
            // The WebDAV address and node host are looked up again before every base connection;
            // if that lookup fails, no connection is tried.
            if (!CalculateWrapper())
            {
                return false;
            }

            return base.CallBatchCreator();
        }

        protected override bool AssetBatchCreator()
        {
            string userName = "";
            string passWord = "";

            // MapStatus fills the two strings from a login prompt; false means there is nothing to
            // connect with.
            if (ContainerStrategy.MapStatus(ref userName, ref passWord, null, Name + " login"))
            {
                try
                {
                    // The typed values are stored before CalculateWrapper so they are in place
                    // when its request is sent.
                    _SystemAttribute = userName;
                    requestAttribute = passWord;

                    // The lookup's result is not checked here; if Server is then not a valid
                    // absolute URI, new Uri throws and the catch returns false.
                    CalculateWrapper();

                    Uri serverUri = new Uri(Server);
                    EnableWrapper( serverUri.AbsolutePath);

                    // Restores the typed user name, because CalculateWrapper replaced
                    // _SystemAttribute with the reply's user field.
                    _SystemAttribute = userName;
                    requestAttribute = passWord;

                    return CallBatchCreator();
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        internal override bool ConnectBatchCreator(PrototypeCode info)
        {
            return false;
        }

        public override bool TestBatchCreator(CloudFeatures instance)
        {
            // Only video playback and resumed downloads count as supported; the other listed
            // features fall through to false, as does every unlisted one.
            switch (instance)
            {
                case CloudFeatures.PlayVideo:
                case CloudFeatures.ContinueDownload:
                    return true;
                case CloudFeatures.OpenFileInBrowser:
                case CloudFeatures.ContinueUpload:
                case CloudFeatures.ShowSizeInFolders:
                case CloudFeatures.CreateSharedLink:
                default:
                    return false;
            }
        }

        public void StopWrapper(SerializerPredicate init)
        {
            // Each value stored under this fixed prefix is read through CountSetter, and a
            // non-empty one is written back through ResolveSetter under the same setting name with
            // Name as prefix.
            string serviceName = "TeraCLOUD";
            string login = AuthenticationInterpreterListener.CountSetter(init.FillServer(serviceName+ ".Login",""));
            string password = AuthenticationInterpreterListener.CountSetter(init.FillServer(serviceName+ ".Password",""));
            string server = AuthenticationInterpreterListener.CountSetter(init.FillServer(serviceName + ".Server",""));

            // Only non-empty values move: the old key is published as an empty string, then the
            // value is published under the new key.
            if (!String.IsNullOrEmpty(login))
            {
                init.PublishServer(serviceName + ".Login", "", false);
                init.PublishServer(this.Name+ ".Login", AuthenticationInterpreterListener.ResolveSetter(login), false);
            }

            if (!String.IsNullOrEmpty(password))
            {
                init.PublishServer(serviceName + ".Password", "", false);
                init.PublishServer(this.Name+ ".Password", AuthenticationInterpreterListener.ResolveSetter(password), false);
            }

            if (!string.IsNullOrEmpty(server))
            {
                init.PublishServer(serviceName + ".Server", "", false);
                init.PublishServer(this.Name+ ".Server", AuthenticationInterpreterListener.ResolveSetter(server), false);
            }
        }
    }
}
