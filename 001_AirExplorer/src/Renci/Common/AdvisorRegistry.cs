/*
 * Holds one metadata instance attached to a file or folder item. It is built from a dictionary
 * whose "$" keys give template, id, parent and scope, and whose other keys become stored field
 * values. ConcatConfiguration compares a new set of values with the stored fields and builds a
 * JSON Patch array: an "add" for each supported new value and a "remove" for each stored key
 * absent from the new set. It sends the array by PUT to the api.box.com metadata endpoint with the
 * owning account's bearer token, and reports success, no change or an error message as a
 * ServerModelConsumer.
 */
using System;
using System.Collections.Generic;
using AirExplorer.Items;
using System.Net;
using AirExplorer.Base;
using Renci.Exceptions;
using Renci.Consumers;
using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Services;
using AirExplorer.Listeners;
using AirExplorer.Lists;

namespace Renci.Common
{
    class AdvisorRegistry : ProducerAttributeService
    {
        #region Properties
        /// <summary>
        /// Holds the "$parent" value given at construction and read through PushConfiguration.
        /// </summary>
        private string _IdentifierRegistry;
        [System.Runtime.CompilerServices.SpecialName]
        public string PushConfiguration() { return this._IdentifierRegistry; }
        [System.Runtime.CompilerServices.SpecialName]
        protected void PrepareConfiguration(string res) { this._IdentifierRegistry = res; }

        /// <summary>
        /// Holds the "$scope" value, which becomes the scope segment of the request URI in
        /// ConcatConfiguration.
        /// </summary>
        private string objectRegistry;
        [System.Runtime.CompilerServices.SpecialName]
        public string QueryConfiguration() { return this.objectRegistry; }
        [System.Runtime.CompilerServices.SpecialName]
        protected void RestartConfiguration(string spec) { this.objectRegistry = spec; }

        /// <summary>
        /// The item the metadata belongs to. Its type picks the files or folders path, and its Id
        /// and SetupMap() supply the URI and the account.
        /// </summary>
        private PrototypeCode paramsRegistry;
        #endregion

        /// <summary>
        /// The four "$" keys are read with the dictionary indexer, so a missing one throws
        /// KeyNotFoundException. A value that is not a string becomes null through "as".
        /// </summary>
        public AdvisorRegistry(Dictionary<string, object> init, PrototypeCode token)
        {
            this.paramsRegistry = token;
            this.DestroyMock(new Dictionary<string, object>());
            this.CalcMock(init["$template"] as string);
            this.Id = init["$id"] as string;
            this.PrepareConfiguration(init["$parent"] as string);
            this.RestartConfiguration(init["$scope"] as string);
            foreach (KeyValuePair<string, object> kvp in init)
            {
                // "$" keys were consumed above, and "editable" is excluded as well. For example,
                // {"$id":"x","editable":true,"color":"red"} stores only "color".
                if (!kvp.Key.StartsWith("$") && kvp.Key != "editable")
                    this.VerifyMock().Add(kvp.Key, kvp.Value);
            }
        }
        public ServerModelConsumer ConcatConfiguration(Dictionary<string, object> v)
        {
            // Tracks whether a comma is needed before the next operation appended to the array.
            bool first = true;
            string values = "[";
            foreach (KeyValuePair<string, object> kvp in v)
            {
                // A null value produces no "add". Its key is still in v, so the removal pass below
                // will not remove it either.
                if (kvp.Value != null)
                {
                    string kvpValue;
                    // If we have a decimal, put the "." separator, otherwise the decimal part is ignored by the server.
                    if (kvp.Value is System.DateTime)
                    {
                        DateTime kvpDT = (DateTime)kvp.Value;
                        // UTC values are shifted to local time first, so the clock time written
                        // and the zzz offset both describe local time.
                        if (kvpDT.Kind == DateTimeKind.Utc) kvpDT = kvpDT.ToLocalTime();
                        kvpValue = AuthenticationInterpreterListener.CollectSetter(kvpDT.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                    }
                    else if (kvp.Value is System.Decimal)
                    {
                        decimal kvpDec = (decimal)kvp.Value;
                        // decimal.ToString() follows the current culture, so a comma separator is
                        // swapped to give a JSON number, for example 3,5 becomes 3.5. The value is
                        // left unquoted.
                        kvpValue = kvpDec.ToString().Replace(",", ".");
                    }
                    else if (kvp.Value is string)
                        kvpValue = AuthenticationInterpreterListener.CollectSetter((string)kvp.Value);
                    else
                    {
                        // Don't know how to handle it, so just ignore it and continue.
                        continue;
                    }

                    if (!first) values += ",";
                    // Each key becomes a JSON Patch path under the root, for example key "color"
                    // gives "/color".
                    values += "{\"op\": \"add\", \"path\":" + AuthenticationInterpreterListener.CollectSetter("/" + kvp.Key) + ", \"value\": " + kvpValue + "}";
                    first = false;
                }
            }

            // Enumerate existing fields that are not included in the new values in order to remove them.
            List<string> keysToRemove = new List<string>();
            // Only keys missing from v entirely are removed. Keys present with null or unsupported
            // values are neither added nor removed.
            foreach (KeyValuePair<string, object> kvp in this.VerifyMock())
            {
                if (!v.ContainsKey(kvp.Key)) keysToRemove.Add(kvp.Key);
            }
            foreach (string k in keysToRemove)
            {
                if (!first) values += ",";
                values += "{\"op\": \"remove\", \"path\":" + AuthenticationInterpreterListener.CollectSetter("/" + k) + "}";
                first = false;
            }
            values += "]";

            if (values == "[]") return new ParserPredicate(); // No change done, so nothing to do.

            // A MapperCode item targets the files endpoint, and any other item the folders
            // endpoint.
            string parentType = this.paramsRegistry is MapperCode ? "files" : "folders";
            // Gives .../2.0/{files|folders}/{item id}/metadata/{scope}/{PopMock()}.
            string requestUri = "https://api.box.com/2.0/" + parentType + "/" + this.paramsRegistry.Id + "/metadata/" + this.QueryConfiguration() + "/" + this.PopMock();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Headers.Add("Authorization", "Bearer " + (this.paramsRegistry.SetupMap() as CustomerModelConsumer).AccessToken);
                    // The body is the operation array built above, so it is sent as a JSON Patch
                    // document.
                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json-patch+json");
                    (this.paramsRegistry.SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, requestUri, "PUT", values);
                }
            }
            catch (Exception ex)
            {
                // A WebException is first translated by VerifyConfiguration. Any failure,
                // including one from the casts above, is returned as a SerializerWrapperItem
                // carrying its message instead of propagating.
                if (ex is WebException) ex = CustomerModelConsumer.VerifyConfiguration(ex as WebException);
                return new SerializerWrapperItem(ex.Message);
            }
            return new ParserPredicate();
        }
    }
}
