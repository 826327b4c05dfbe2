/*
 * Represents one remote file inside a folder, parsed from the service's file JSON and using the
 * same ModelRole client as its parent ExceptionValueAnnotation. ExcludeBatchCreator fills the
 * fields and runs again after move and rename to reload them from the server's reply. Copy, move,
 * trash and rename send hand-built JSON POST requests and keep the parent's cached Files list in
 * step; a file without a parent (_ServiceCode null) gets false from these. The thumbnail is
 * downloaded once and kept in memory, and the stored FileHash is offered as an MD5 hash.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using AirExplorer.Lists;
using AirExplorer.Annotations;
using AirExplorer.Listeners;
using AirExplorer.Items;
using Renci.Writers;
using Renci.Instances;
using Renci.Schemes;
using AirExplorer.Dictionaries;
using CloudClient.Model;

namespace Renci.Consumers
{
    class ReaderModelConsumer : MapperCode
	{
		/// <summary>
		/// Thumbnail URL from ThumbLink; null when the entry has none.
		/// </summary>
		string m_FacadeDefinition;
        /// <summary>
        /// DownloadLink from the JSON; the value "n/a" makes VisitBatchCreator ask the server
        /// instead.
        /// </summary>
        string tagDefinition;
        string productDefinition;
        /// <summary>
        /// Cached thumbnail bytes, null until the first successful download.
        /// </summary>
        byte[] procDefinition;
		/// <summary>
		/// FileHash from the JSON, returned as the MD5 hash by LogoutBatchCreator.
		/// </summary>
		string m_FactoryRole;
		
        internal string MapMapper()
        {
            return m_FacadeDefinition;
        }

        internal string AddMapper()
        {
            return tagDefinition;
        }

        internal string Link
        {
            get { return productDefinition; }
        }
        
        internal string TestMapper()
        {
            return m_FactoryRole;
        }

        private static string QuoteJson(string value)
        {
            return new JavaScriptSerializer().Serialize(value ?? "");
        }

        public ReaderModelConsumer()
		{
		}

        /// <summary>
        /// The parent folder's Id is set as parent id before parsing, and a ParentID in the JSON
        /// replaces it.
        /// </summary>
        public ReaderModelConsumer(Dictionary<string, object> reference, AccountTokenList ord)
        {
            _ServiceCode = ord;
            EnableMap(ord.SetupMap()); 
            CalculateMap(ord.Id);
            ExcludeBatchCreator(reference);
        }

        public ReaderModelConsumer(Dictionary<string, object> task, ModelRole counter)
        {
            _ServiceCode = null;
            EnableMap(counter); 
            ExcludeBatchCreator(task);
        }

        /// <summary>
        /// Copies the links and hash from another ReaderModelConsumer but not the cached thumbnail
        /// bytes; spec must be a ReaderModelConsumer or the cast gives null and the call throws.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode spec)
        {
            base.RateBatchCreator(spec);

            m_FacadeDefinition = (spec as ReaderModelConsumer).MapMapper();
            tagDefinition = (spec as ReaderModelConsumer).AddMapper();
            productDefinition = (spec as ReaderModelConsumer).Link;
            m_FactoryRole = (spec as ReaderModelConsumer).TestMapper();
        }       

        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new ExceptionValueAnnotation(AwakeMap(), (ModelRole)SetupMap()); 
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }

            return Name;
        }

        /// <summary>
        /// Name, FileId, DateModified, Size, DownloadLink and Link are required; FileHash, ParentID
        /// and ThumbLink are optional. Date and size must parse as long.
        /// </summary>
        protected virtual void ExcludeBatchCreator(Dictionary<string, object> key)
        {
            this.Name = (string)key["Name"];
            this.Id = (string)key["FileId"];

            if (key.ContainsKey("FileHash"))
            {
                m_FactoryRole = (string)key["FileHash"];
            }

            if (key.ContainsKey("ParentID"))
            {
                CalculateMap((string)key["ParentID"]);
            }
            else if (PostMap() != null)
            {
                CalculateMap(PostMap().Id);
            }

            this.CheckMock(AuthenticationInterpreterListener.LoginProducer(long.Parse(key["DateModified"].ToString())));

            // No creation date is read; RemoveMock takes WriteMock() after the modified date has
            // been stored.
            this.RemoveMock(this.WriteMock());

            this.Size = long.Parse(key["Size"].ToString());

            if (key.ContainsKey("ThumbLink"))
            {
                m_FacadeDefinition = (string)key["ThumbLink"];
            }
            else
            {
                // Cleared so a reload without ThumbLink drops an older URL; cached bytes in
                // procDefinition are kept.
                m_FacadeDefinition = null;
            }

            tagDefinition = (string)key["DownloadLink"];
            productDefinition = (string)key["Link"];
        }

        /// <summary>
        /// Copies into destination with overwrite_if_exists set, refusing the current parent; the
        /// destination is refreshed so its cache shows the copy.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            if (_ServiceCode != null)
            {
                if (destination == this.PostMap())
                {
                    return false;
                }

                try
                {
                    string requestKey = "{\"session_id\": \"OAUTH\", \"src_file_id\": \"" + this.Id + "\", \"dst_folder_id\": \"" + destination.Id + "\", \"move\": \"false\", \"overwrite_if_exists\": \"true\"}";
                    (this.SetupMap() as ModelRole).ForgotMapper("/file/move_copy.json", requestKey, "POST");

                    destination.Refresh();
                    return true;
                }
                catch (Exception ex)
                {                    
                    return new SerializerWrapperItem(ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Ignores key and wraps this file in a new PolicyDefinition.
        /// </summary>
        public override StatusPredicate WriteBatchCreator(ref string key)
        {
            return new PolicyDefinition(this);
        }

        /// <summary>
        /// After the trash request, the file leaves the parent's cached Files list if that list is
        /// loaded.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            try
            {
                string requestContent = "{\"session_id\": \"OAUTH\", \"file_id\": \"" + Id + "\"}";
                (this.SetupMap() as ModelRole).ForgotMapper("/file/trash.json", requestContent, "POST");

                if (_ServiceCode != null && _ServiceCode.Files != null)
                {
                    _ServiceCode.Files.Remove(this);
                }

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Uses the DownloadLink from the listing unless it is "n/a"; then each call asks GetMapper
        /// for /download/file.json/{Id}, one request per call.
        /// </summary>
        public override string VisitBatchCreator()
        {
            if (tagDefinition != "n/a")
            {
                return tagDefinition;
            }

            return (SetupMap() as ModelRole).GetMapper("/download/file.json/" + Id);
        }

        public override string CancelBatchCreator()
        {
            return productDefinition;
        }

        /// <summary>
        /// Nothing is cached when the download fails or no URL exists, so null is returned and the
        /// next call tries again.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            if (procDefinition != null)
            {
                return procDefinition;
            }
            else if (!string.IsNullOrEmpty(m_FacadeDefinition))
            {
                try
                {
                    string url = m_FacadeDefinition;

                    using (WebClient wc = new WebClient())
                    {
                        procDefinition = wc.DownloadData(url);

                        return procDefinition;
                    }
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Moves the file and rehomes this object: it leaves the old parent's Files, takes target
        /// as parent, reloads its fields from the reply and joins target's Files when that list is
        /// loaded.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList target)
        {
            if (_ServiceCode != null)
            {
                if (target == this.PostMap())
                {
                    return false;
                }

                try
                {
                    string requestKey = "{\"session_id\": \"OAUTH\", \"src_file_id\": \"" + this.Id + "\", \"dst_folder_id\": \"" + target.Id + "\", \"move\": \"true\", \"overwrite_if_exists\": \"true\"}";
                    string result = (this.SetupMap() as ModelRole).ForgotMapper("/file/move_copy.json", requestKey, "POST");

                    if (_ServiceCode != null && _ServiceCode.Files != null)
                    {
                        _ServiceCode.Files.Remove(this);
                    }

                    _ServiceCode = target;

                    var serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> filexx = serializer.Deserialize<Dictionary<string, object>>(result);

                    this.ExcludeBatchCreator(filexx);

                    if (target.Files != null)
                    {
                        target.Files.Add(this);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Opens Link through AuthenticationInterpreterListener.InstantiateProducer; empty Link
        /// does nothing and exceptions are discarded.
        /// </summary>
        public override void FindBatchCreator()
        {
            if (string.IsNullOrEmpty(productDefinition))
            {
                return;
            }

            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(productDefinition);
            }
            catch { }
        }

        /// <summary>
        /// Renames on the service and reloads all fields from the reply through
        /// ExcludeBatchCreator.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            try
            {
                string requestKey = "{\"session_id\": \"OAUTH\",\"new_file_name\": " + QuoteJson(newName) + ",\"file_id\": \"" + this.Id + "\"}";
                string result = (this.SetupMap() as ModelRole).ForgotMapper("/file/rename.json", requestKey, "POST");

                var serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                var file = serializer.Deserialize<Dictionary<string, object>>(result);

                this.ExcludeBatchCreator(file);
                
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Only MD5 can be answered, and only when the JSON carried FileHash; other HashEnum values
        /// or a missing hash give null.
        /// </summary>
        public override SetterPredicate LogoutBatchCreator(HashEnum last)
        {
            if (last == HashEnum.MD5)
            {
                if (!string.IsNullOrEmpty(m_FactoryRole))
                {
                    return new SetterPredicate(HashEnum.MD5, m_FactoryRole);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false for any pair of dates.
        /// </summary>
        public override bool ValidateBatchCreator(DateTime ident, DateTime selection)
        {
            return false;
        }
	}
}
