/*
 * Downloads a file's content from the Box content endpoint, optionally a given version, into the
 * caller's stream at an offset, retrying rate-limited (429) requests after a wait and rethrowing
 * other web errors through CustomerModelConsumer.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using AirExplorer.Lists;
using Renci.Consumers;

namespace AirExplorer.Composer {
    internal class AnnotationClassComp : Renci.Instances.ComposerUtilsInstance {
        private MapperCode _ObserverRegistry;
        private string modelRegistry;

        public AnnotationClassComp(MapperCode first, string vis = null) {
            this._ObserverRegistry = first;
            this.modelRegistry = vis;
        }

        public override bool ViewBatchCreator(Stream spec, long insert_SECONDAt) {
            Boolean flag = false;
            Int32 num = 1;
            do {
                try {
                    String url = "https://api.box.com/2.0/files/" + this._ObserverRegistry.Id + "/content";
                    if (!String.IsNullOrEmpty(this.modelRegistry))
                        url = url + "?version=" + this.modelRegistry;
                    Dictionary<String, String> headers = new Dictionary<string, string>();
                    headers.Add("Authorization", "Bearer " + (this._ObserverRegistry.SetupMap() as CustomerModelConsumer).AccessToken);
                    this.RestartCallback(spec, insert_SECONDAt, url, headers, this._ObserverRegistry.Size);
                    flag = true;
                } catch (WebException ex) {
                    // Only a 429 in the message is retried, and num counts attempts, so a seventh
                    // failure (num 7) rethrows, giving at most seven requests.
                    if (!ex.Message.Contains("429"))
                        throw CustomerModelConsumer.VerifyConfiguration(ex);
                    if (num >= 7)
                        throw CustomerModelConsumer.VerifyConfiguration(ex);
                    // The wait is CalcConfiguration(num) seconds; continue jumps to the while
                    // test, which repeats because flag is still false.
                    Thread.Sleep(CustomerModelConsumer.CalcConfiguration(num) * 1000);
                    num++;
                    continue;
                } catch {
                    return false;
                }
            }
            while (flag == false);
            return true;
        }
    }
}
