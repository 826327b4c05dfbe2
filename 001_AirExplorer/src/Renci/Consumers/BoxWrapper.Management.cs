/*
 * Keeps the Box client credentials and redirect address used by the OAuth requests in
 * CustomerModelConsumer.cs, and supplies the AccessToken property that every API call there reads
 * for its Bearer header. The getter returns the cached token while it is still outside a random
 * safety margin before expiry. Otherwise it runs the authorization chain in CustomizeBatchCreator,
 * which may open an interactive login. It shares requestRegistry and m_AlgoRegistry with that
 * chain.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using AirExplorer.Lists;
using Renci.Common;
using AirExplorer.Composer;
using AirExplorer.Containers;
using AirExplorer.Dictionaries;
using AirExplorer.Listeners;
using System.Collections;
using AirExplorer.Annotations;
using AirExplorer.Items;
using AirExplorer.Classes;
using AirExplorer.Licensing;
using AirExplorer.Multipart;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using AirExplorer.Traits;
using Renci.SshNet;
using Renci.Instances;
using Renci.Common;
using Renci.Consumers;
using Renci.Info;
using Renci.Resolver;
using Renci.Schemes;
using Renci.Singletons;
using Renci.Writers;
using CloudClient.Model;




namespace Renci.Consumers
{
	/// <summary>
	/// Provides Box.com API methods using their REST API. To be used with Airexplorer
	/// </summary>
    internal partial  class CustomerModelConsumer :  MappingCode
    {
        /// <summary>
        /// Sent as client_id in the authorize URL, the refresh-token request and the code exchange.
        /// </summary>
        internal static string _FieldRegistry = "YOUR_BOX_CLIENT_ID";
        /// <summary>
        /// Sent as client_secret in both token requests.
        /// </summary>
        internal static string serializerRegistry = "YOUR_BOX_CLIENT_SECRET";
        /// <summary>
        /// Sent URL-encoded as redirect_uri; the authorize URL and the code exchange in
        /// DisableConfiguration send the same value.
        /// </summary>
        internal static string _ParamRegistry = "https://www.app.example/thanks/";
        

        /// <summary>
        /// Returns its argument unchanged, cast to ArrayList.
        /// </summary>
        internal static object CancelReflectiveConfiguration(ArrayList a)
        {
            return (ArrayList)a;
        }

        #region Authorization Token
        
        /// <summary>
        /// Current access token, in the form CountSetter returns. Cleared to "" by
        /// CreateConfiguration after repeated 401 responses.
        /// </summary>
        private string requestRegistry;

        internal string AccessToken
        {
            get
            {
                // Serializes the expiry check and any refresh, so that concurrent callers wait for
                // one refresh instead of each starting their own.
                lock(this)
                {
                    // When RevertServer() reports true, the token and expiry are reloaded from the
                    // "Box.AccessToken" and "Box.ExpireTime" entries before the check.
                    if (RevertMap() != null && RevertMap().RevertServer())
                    {
                        RevertMap().RateMock(false);

                        requestRegistry = AuthenticationInterpreterListener.CountSetter(RevertMap().FillServer("Box.AccessToken", ""));
                        m_AlgoRegistry = (DateTime)RevertMap().TestServer("Box.ExpireTime", DateTime.MinValue);
                    }

                    // The margin is 60 to 204 seconds, since Next(145) yields 0 to 144. A token
                    // with 150 s left is reused when the margin is 100, and refreshed when it is
                    // 160.
                    var response_time = new Random().Next(145) + 60;
                    if (requestRegistry.Length > 0 && m_AlgoRegistry != DateTime.MinValue && m_AlgoRegistry - new TimeSpan(0, 0, response_time) > DateTime.Now)
                    {
                        //Not expired
                        return requestRegistry;
                    }
                    // CustomizeBatchCreator's result is ignored. Whatever token it leaves in
                    // requestRegistry is returned, even if every step failed.
                    CustomizeBatchCreator(RevertMap(), true);
                
                    return requestRegistry;
                }
            }
        }


        #endregion
    }
}
