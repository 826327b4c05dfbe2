/*
 * Extends a Drive file entry with shortcut data parsed from the JSON: the target's id and whether
 * the target is a folder. ForgotBatchDescriptor resolves the shortcut by fetching the target's
 * metadata through the v2 API. It wraps the result as a folder or a plain file object and returns
 * null on any failure.
 */
using System;
using System.Collections.Generic;

namespace AirExplorer.Roles
{
    class PolicyAnnotationRole : Serialization.MappingDispatcherSerializer, Renci.Common.BaseCode
    {
        string issuesRule;
        bool _ContextRule;

        public PolicyAnnotationRole(Dictionary<string, object> ident, Lists.AccountTokenList b) : base(ident, b) { }
        public PolicyAnnotationRole(Dictionary<string, object> last, Expressions.FieldRule map) : base(last, map){ }

        /// <summary>
        /// The base parsing runs first, so the shortcut fields are added on top of the ordinary
        /// file data.
        /// </summary>
        protected override void ExcludeBatchCreator(Dictionary<string, object> v)
        {
            base.ExcludeBatchCreator(v);
            if (v.ContainsKey("shortcutDetails"))
            {
                Dictionary<string, object> shortcutDetails = (Dictionary<string, object>)v["shortcutDetails"];
                issuesRule = shortcutDetails["targetId"] as string;
                string mimeType = shortcutDetails["targetMimeType"] as string;
                // Only the exact Drive folder MIME type sets the flag; for any other target, or
                // without shortcutDetails, the flag stays false.
                _ContextRule = (mimeType == "application/vnd.google-apps.folder");
            }
        }
        
        public bool ReadBatchDescriptor()
        {
            return _ContextRule;
        }
        
        public Annotations.PrototypeCode ForgotBatchDescriptor()
        {
            // Without a target id there is nothing to fetch.
            if (string.IsNullOrEmpty(issuesRule))
                return null;
            try
            {
                string rawjson = (SetupMap() as Expressions.FieldRule).ConnectProperty("files/" + issuesRule, false, "2");
                System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> json = jsonSerializer.Deserialize<Dictionary<string, Object>>(rawjson);
                // A missing mimeType key throws, and the catch below turns that into null, just
                // like a failed request.
                if ((string)json["mimeType"] == "application/vnd.google-apps.folder")
                    return new ProxyAnnotationRole(json, (Expressions.FieldRule)SetupMap());
                return new Serialization.MappingDispatcherSerializer(json, (Expressions.FieldRule)SetupMap());
            }
            catch { }
            return null;
        }
    }
}
