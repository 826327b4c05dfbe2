/*
 * Downloads a drive item's content, or one given version of it, into a stream from an offset,
 * retrying when throttled. Each attempt first runs DisableOrder().RunSetter() under the account's
 * lock. It then builds the content URL with a bearer token and passes it to RestartCallback
 * together with the item's size.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using AirExplorer.Lists;
using AirExplorer.Roles;
using AirExplorer.UI;
using Renci.Instances;
using System.Collections.Generic;

namespace Renci.Schemes
{
    internal class SetterObserverSchema : ComposerUtilsInstance
    {
        private MapperCode merchantRole;

        /// <summary>
        /// Optional version id; when set, the download targets that version's content.
        /// </summary>
        private string _GetterRole;

        public SetterObserverSchema(MapperCode spec, string attr = null)
        {
            this.merchantRole = spec;
            this._GetterRole = attr;
        }

        public override bool ViewBatchCreator(Stream first, long cust)
        {
            bool done = false;

            for (int wait = 1; ; )
            {
                try
                {
                    var lockObject = (this.merchantRole.SetupMap() as PublisherAnnotationRole).StartOrder();
                    var token = false;

                    try
                    {
                        Monitor.Enter(lockObject, ref token);

                        (this.merchantRole.SetupMap() as PublisherAnnotationRole).DisableOrder().RunSetter();
                    }
                    finally
                    {
                        if (token)
                        {
                            Monitor.Exit(lockObject);
                        }
                    }

                    var id = (this.merchantRole as AuthenticationRole).FillGlobal();
                    if (!string.IsNullOrEmpty(_GetterRole))
                    {
                        id = id + "/versions/" + _GetterRole;
                    }

                    string uri = (this.merchantRole.SetupMap() as PublisherAnnotationRole)._WriterRole + id + "/content";
                    var header = new Dictionary<string, string>() { { "Authorization", "Bearer " + (this.merchantRole.SetupMap() as PublisherAnnotationRole).AccessToken } };

                    this.RestartCallback(first, cust, uri, header, merchantRole.Size);

                    done = true;
                    
                }
                catch (WebException webException)
                {
                    // On HTTP 429 the wait is RegisterOrder(wait) seconds, with wait counting from
                    // 1 to 11. The twelfth throttled reply is turned into an exception by
                    // DefineOrder and thrown.
                    if (webException.Message.Contains("429"))
                    {
                        if (wait < 12)
                        {
                            Thread.Sleep(PublisherAnnotationRole.RegisterOrder(wait) * 1000);
                            wait++;
                            continue;
                        }
                        else
                        {
                            throw PublisherAnnotationRole.DefineOrder(webException);
                        }
                    }

                    // A 416 reply to a request with a non-zero offset restarts the download from
                    // offset zero into the same stream.
                    if (webException.Message.Contains("416") && cust > 0)
                    {
                        return this.ViewBatchCreator(first, 0);
                    }

                    throw;
                }

                // The loop exits only after a successful call; retries come back through continue.
                if (done)
                    break;
            }
            return true;
        }
    }
}
