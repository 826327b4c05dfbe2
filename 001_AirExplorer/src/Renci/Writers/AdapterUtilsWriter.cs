/*
 * Connects an account to a WebDAV server whose files live under a per-user remote.php/dav/files/
 * path, and adds thumbnail and public share link calls that go to the server's other endpoints.
 * Login shows a dialog, turns the entered address into that per-user files URL, and stores it in
 * Server without a trailing slash. It keeps reopening the dialog until a connection works or the
 * user cancels. The share and preview calls find the site root by cutting Server just before
 * "remote.php", so they depend on Server keeping that segment.
 */
using AirExplorer.Annotations;
using AirExplorer.Configuration;
using AirExplorer.Cryptography;
using AirExplorer.Jobs;
using AirExplorer.Listeners;
using AirExplorer.Roles;
using AirExplorer.Services;
using AirExplorer.Types;
using CloudClient.Model;
using CloudClient.Properties;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using AirExplorer.Items;
using AirExplorer.Lists;

namespace Renci.Writers
{
    class AdapterUtilsWriter : AttrAttributeService
    {
        public AdapterUtilsWriter()
        {
            Name = "Nextcloud";

            TestMap(Resources.favicon_nextcloud);
            DeleteMap(Resources.favicon_32_nextcloud);
            GetMap(Resources.favicon_48_nextcloud);

            ComputeMap(MappingCode.CloudTypes.Personal | MappingCode.CloudTypes.NAS);
        }

        private string VisitWrapper(string path, string user)
        {
            if (path.Contains("remote.php/dav/files/"))
            {
                return path;
            }

            if (!path.EndsWith("/"))
            {
                path += "/";
            }

            if (!path.StartsWith("http"))
            {
                path = "https://" + path;
            }

            return path + "remote.php/dav/files/" + user + "/";
        }

        protected override bool AssetBatchCreator()
        {
            using (ExceptionObserverSchema dlg = new ExceptionObserverSchema(Server, _SystemAttribute, requestAttribute, threadAttribute, Name, null, _FieldAttribute,serializerAttribute))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Server = VisitWrapper(dlg.m_GlobalAttribute, dlg.Login);
                    if (Server.Length > 0)
                    {
                        try
                        {
                            // Server is stored without a trailing slash, so the slash VisitWrapper
                            // appended is removed again.
                            if (Server.EndsWith("/"))
                            {
                                Server = Server.Substring(0, Server.Length - 1);
                            }

                            if (!Server.StartsWith("http"))
                            {
                                Server = "https://" + Server;
                            }

                            // A malformed address throws here, and the catch returns false without
                            // reopening the dialog.
                            Uri serverUri = new Uri(Server);
                            EnableWrapper(serverUri.AbsolutePath);

                            _SystemAttribute = dlg.Login;

                            requestAttribute = dlg._MapperAttribute;

                            if(CallBatchCreator())
                            {
                                return true;
                            }

                            // A failed connection reopens the dialog through recursion, so this
                            // only ends on success, cancel or an exception.
                            return AssetBatchCreator();
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first capture group of a case-insensitive, single-line match of the pattern
        /// token, or an empty string when nothing matches.
        /// </summary>
        private static string AwakeWrapper(string info, string token)
        {
            Regex regex = new Regex(token, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            Match match = regex.Match(info);

            if (!match.Success)
            {
                return "";
            }
            else
            {
                return match.Result("${1}");
            }
        }

        internal override string FillBatchCreator(PrototypeCode key)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The Basic header is built by hand from the stored user name and password
                    // joined by a colon.
                    string encoded = System.Convert.ToBase64String(Encoding.ASCII.GetBytes(_SystemAttribute + ":" + requestAttribute));
                    client.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", encoded);

                    client.Headers.Add("OCS-APIRequest", "true");
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                    string url = Server.Substring(0, Server.IndexOf("remote.php") - 1) + "/ocs/v2.php/apps/files_sharing/api/v1/shares";
                    string content = "shareType=3&path=" + key.Id;
                    string ret = client.UploadString(url, content);

                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(ret);
                    // The link is the text of ocs/data/url; a missing node throws, which ends in
                    // the empty-string return.
                    return xmlDocument.SelectSingleNode("ocs/data/url").InnerText;
                }
            }
            catch
            {
            }

            return "";
        }

        internal override byte[] SelectBatchCreator(PrototypeCode i)
        {
            try
            {
                
                string ext = i.Name.Substring(i.Name.LastIndexOf(".")).ToLower();
                // Only these media extensions ask for a preview, matched by a substring search of
                // the list; other files get null.
                if (".jpg .jpeg .png .tiff .tif .gif .bmp .avi .mov .mp4 .3gp".Contains(ext))
                {
                    using (WebClient client = new WebClient())
                    {
                        ServicePointManager.Expect100Continue = false;
                        string encoded = System.Convert.ToBase64String(Encoding.ASCII.GetBytes(_SystemAttribute + ":" + requestAttribute));
                        client.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", encoded);

                        client.Headers.Add("OCS-APIRequest", "true");
                        // Uses the same site-root cut as FillBatchCreator and asks for a 256 by
                        // 256 cover-mode preview of i.Id.
                        string url = Server.Substring(0, Server.IndexOf("remote.php") - 1) + "/index.php/core/preview.png?file=" + i.Id + "&x=256&y=256&a=1&mode=cover&forceIcon=0";
                        return client.DownloadData(url);
                    }
                }


                return null;
            }
            catch
            {
                return null;
            }
           
        }
        /// <summary>
        /// Supplies a single ParserAttribute bound to this account.
        /// </summary>
        protected override List<AccountTokenList> CountBatchCreator()
        {
            var list = new List<AccountTokenList>();
            list.Add(new ParserAttribute(this));
            return list;
        }
    }
}
