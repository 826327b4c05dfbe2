/*
 * Describes one field of a metadata template, read from a dictionary: display name, type, hidden
 * flag, optional description and key. For the "enum" type it also gathers the keys of the allowed
 * options into a list exposed by RunVisitor. CreatorModelConsumer builds one of these per entry in
 * a template's "fields".
 */
using System;
using System.Collections.Generic;
using AirExplorer.Base;
using System.Collections;
using AirExplorer.Annotations;
using Renci.Consumers;

namespace Renci.Common
{
    class InterceptorRegistry : ContextPredicate
    {
        #region Properties
        private bool _ParameterRegistry;
        public bool Hidden
        {
            get { return this._ParameterRegistry; }
            private set { this._ParameterRegistry = value; }
        }

        private string registryRegistry;
        public string Description
        {
            get { return this.registryRegistry; }
            private set { this.registryRegistry = value; }
        }

        private string _WatcherRegistry;
        public string Key
        {
            get { return this._WatcherRegistry; }
            private set { this._WatcherRegistry = value; }
        }

        /// <summary>
        /// Option keys of an enum field. They are set only when Type is "enum", so RunVisitor
        /// returns null for every other type.
        /// </summary>
        private List<string> instanceRegistry;
        #endregion

        /// <summary>
        /// "displayName", "type", "hidden" and "key" must be present, or the indexer throws.
        /// "hidden" is unboxed, so a non-bool value throws InvalidCastException, while
        /// "description" is optional.
        /// </summary>
        public InterceptorRegistry(Dictionary<string, object> task)
        {
            this.Name = task["displayName"] as string;
            this.Type = task["type"] as string;
            this.Hidden = (bool)task["hidden"];
            if (task.ContainsKey("description"))
                this.Description = task["description"] as string;
            this.Key = task["key"] as string;
            if (this.Type == "enum")
            {
                // The possible values for a field of enum type, e.g. to present them in a combo box while editing.
                this.WriteVisitor(new List<string>());
                // UpdateConfiguration turns the ArrayList into dictionaries, and each option
                // contributes its "key". For example, options [{key:"Red"},{key:"Blue"}] yield
                // ["Red","Blue"].
                ArrayList al = (ArrayList)task["options"];
                List<Dictionary<string, object>> opt = CustomerModelConsumer.UpdateConfiguration(al);
                foreach (var enumValue in opt)
                    this.RunVisitor().Add(enumValue["key"] as string);
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public List<string> RunVisitor() { return this.instanceRegistry; }
        [System.Runtime.CompilerServices.SpecialName]
        private void WriteVisitor(List<string> value) { this.instanceRegistry = value; }
    }
}
