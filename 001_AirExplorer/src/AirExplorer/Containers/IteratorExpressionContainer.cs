/*
 * Turns one deserialized collaboration JSON object into a collaborator record. Id, role and status
 * are copied as they are, and the creating user's name and login go into two private fields that
 * ChangeConfiguration and AddConfiguration read back. The accessible_by user's name and login
 * become Name and Email.
 */
using System;
using AirExplorer.Composer;
using System.Collections.Generic;

namespace AirExplorer.Containers
{
	class IteratorExpressionContainer : CloudClient.Model.Collaborator
	{

        public string Status {
            get;
            private set;
        }

        private String iteratorRegistry;

        public String ChangeConfiguration() {
            return iteratorRegistry;
        }

        void MapConfiguration(String param) {
            iteratorRegistry = param;
        }

        private String _DicRegistry;

        public String AddConfiguration() {
            return _DicRegistry;
        }

        void ListConfiguration(String value) {
            _DicRegistry = value;
        }


        /// <summary>
        /// Every key read here must exist, or the dictionary indexer throws KeyNotFoundException; a
        /// created_by or accessible_by value that is not a dictionary becomes null and fails on the
        /// next lookup.
        /// </summary>
        public IteratorExpressionContainer(Dictionary<String, Object> reference) {
            Id = reference["id"] as String;
            Role = reference["role"] as String;
            Status = reference["status"] as String;
            Dictionary<String, Object> dictionary = reference["created_by"] as Dictionary<String, Object>;
            MapConfiguration(dictionary["name"] as String);
            ListConfiguration(dictionary["login"] as String);
            Dictionary<String, Object> dictionary2 = reference["accessible_by"] as Dictionary<String, Object>;
            Name = dictionary2["name"] as String;
            Email = dictionary2["login"] as String;
		}
	}
}
