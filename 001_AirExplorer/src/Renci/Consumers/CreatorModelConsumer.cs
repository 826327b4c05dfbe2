/*
 * Describes a metadata template, read from a dictionary: display name, hidden flag, templateKey,
 * scope, and one InterceptorRegistry per entry of "fields". The parameterless constructor makes a
 * "Custom Metadata" entry with key "properties". That entry has no scope and no field list
 * installed by this class.
 */
using System.Collections.Generic;
using System.Collections;
using Renci.Common;
using AirExplorer.Roles;
using AirExplorer.Annotations;
using Renci.Exceptions;
using Renci.Consumers;
using AirExplorer.Dictionaries;
using AirExplorer.Base;
using AirExplorer.Listeners;

namespace Renci.Consumers
{
    class CreatorModelConsumer : ModelBaseRole
    {
        #region Properties
        private bool _DatabaseRegistry;
        public bool Hidden
        {
            get { return this._DatabaseRegistry; }
            private set { this._DatabaseRegistry = value; }
        }

        private string m_SingletonRegistry;
        public string Key
        {
            get { return this.m_SingletonRegistry; }
            private set { this.m_SingletonRegistry = value; }
        }

        /// <summary>
        /// Holds the template's "scope" value, read back through CountVisitor.
        /// </summary>
        private string m_TokenizerRegistry;
        [System.Runtime.CompilerServices.SpecialName]
        public string CountVisitor() { return this.m_TokenizerRegistry; }
        [System.Runtime.CompilerServices.SpecialName]
        private void RevertVisitor(string param) { this.m_TokenizerRegistry = param; }
        #endregion

        /// <summary>
        /// "displayName", "hidden", "templateKey", "scope" and "fields" must all be present, or the
        /// indexer throws. "hidden" must be a bool and "fields" an ArrayList, or the casts throw.
        /// </summary>
        public CreatorModelConsumer(Dictionary<string, object> instance)
        {
            this.UpdateMock(new List<ContextPredicate>());
            this.Name = instance["displayName"] as string;
            this.Hidden = (bool)instance["hidden"];
            this.Key = instance["templateKey"] as string;
            this.RevertVisitor(instance["scope"] as string);
            // Fields are added in the order UpdateConfiguration returns them, one
            // InterceptorRegistry per dictionary.
            List<Dictionary<string, object>> doc = CustomerModelConsumer.UpdateConfiguration((ArrayList)instance["fields"]);
            foreach (Dictionary<string, object> fieldDic in doc)
            {
                InterceptorRegistry crpField = new InterceptorRegistry(fieldDic);
                this.SearchMock().Add(crpField);
            }
        }

        /// <summary>
        /// Only Name and Key are set here. The scope stays null and UpdateMock is not called.
        /// </summary>
        public CreatorModelConsumer()
        {
            this.Name = "Custom Metadata";
            this.Key = "properties";
        }
    }
}
