using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using Renci.Consumers;
using Renci.Instances;
using AirExplorer.Composer;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Structs;

namespace AirExplorer.Serialization
{
    /// <summary>
    /// A Naver file built from a listing entry. Its Id is the full path, for example "/docs/a.txt",
    /// with Name "a.txt" and the parent "/docs/".
    /// </summary>
    internal class PoolRole : MapperCode
    {
        /// <summary>
        /// In this constructor the parent folder is known. The other constructor leaves the parent
        /// null and resolves it later from the stored parent path.
        /// </summary>
        public PoolRole(Dictionary<string, object> task, AirExplorer.Lists.AccountTokenList vis)
        {
            _ServiceCode = vis;
            EnableMap(vis.SetupMap());
            SetupOrder(task);
        }

        public PoolRole(Dictionary<string, object> task, AirExplorer.Licensing.TagRole cont)
        {
            _ServiceCode = null;
            EnableMap(cont);
            SetupOrder(task);
        }

        /// <summary>
        /// Builds the display path lazily. If there is no parent object, a SetterClassStruct is
        /// created from the parent path and kept for later calls.
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new SetterClassStruct(AwakeMap(), (AirExplorer.Licensing.TagRole)SetupMap());
            }
            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }
            return Name;
        }

        /// <summary>
        /// Reads a listing entry. "href" supplies the path. "resourceno" is required, and its
        /// absence throws KeyNotFoundException.
        /// </summary>
        private void SetupOrder(Dictionary<string, object> asset)
        {
            if (asset.ContainsKey("href"))
            {
                Id = (string)asset["href"];
            }
            // The Name is the text after the last "/". For "/a/b.txt" that gives "b.txt", and the
            // parent is "/a/".
            Name = Id.Substring(Id.LastIndexOf("/") + 1);
            CalculateMap(Id.Substring(0, Id.LastIndexOf("/") + 1));
            accountRole = asset["resourceno"].ToString();
            DateTime dateTime;
            if (asset.ContainsKey("getlastmodified"))
            {
                DateTime.TryParse((string)asset["getlastmodified"], null, DateTimeStyles.RoundtripKind, out dateTime);
                CheckMock(dateTime);
            }
            if (asset.ContainsKey("creationdate"))
            {
                DateTime.TryParse((string)asset["creationdate"], null, DateTimeStyles.RoundtripKind, out dateTime);
                RemoveMock(dateTime);
            }
            if (asset.ContainsKey("getcontentlength"))
            {
                Size = long.Parse(asset["getcontentlength"].ToString());
            }
            if (asset.ContainsKey("thumbnailpath"))
            {
                // A thumbnail is fetched only when the flag is "Y" and a resourceno is present. A
                // mediaType entry selects the image thumbnail API over the .thumbnail file.
                bool hasThumbnail = asset["thumbnailpath"] as string == "Y";
                if (hasThumbnail && asset.ContainsKey("resourceno"))
                {
                    proxyRole = true;
                }
            }
            m_InfoRole = asset.ContainsKey("mediaType");
        }

        /// <summary>
        /// Rebuilds Id and the parent path from the current parent folder, for example after that
        /// folder was renamed or moved.
        /// </summary>
        internal void EnableOrder()
        {
            CalculateMap(PostMap().Id);
            Id = PostMap().Id + Name;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool ValidateBatchCreator(DateTime first, DateTime counter)
        {
            return false;
        }

        /// <summary>
        /// The thumbnail bytes are cached after the first successful fetch. A null result from the
        /// fetch is not cached, so the next call fetches again.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            if (_PublisherRole == null)
            {
                if (proxyRole)
                {
                    if (m_InfoRole)
                    {
                        _PublisherRole = ((AirExplorer.Licensing.TagRole)SetupMap()).GetOrder(true, accountRole, "type=f200_200");
                    }
                    else
                    {
                        _PublisherRole = ((AirExplorer.Licensing.TagRole)SetupMap()).GetOrder(false, ".thumbnail/" + accountRole + "_thumbnail.png", "NDriveSvcType=NHN%2FND-WEB+Ver");
                    }
                    return _PublisherRole;
                }
                return null;
            }
            return _PublisherRole;
        }

        public override StatusPredicate WriteBatchCreator(ref string setup)
        {
            return new RepositoryRole(this);
        }

        public override string VisitBatchCreator()
        {
            return AuthenticationInterpreterListener.PrepareProducer(this);
        }

        /// <summary>
        /// A rename is a DoMove to the same parent. The local Name and Id change only after the
        /// server reports "success". Errors come back as a result object and are never thrown.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            try
            {
                // AwakeMap is expected to end in "/", so "/a/" plus "c.txt" gives "/a/c.txt".
                string newId = AwakeMap() + newName;
                string parameters = "dummy=38404&overwrite=T&bShareFireCopy=true&orgresource=" + HttpUtility.UrlEncode(Id) + "&dstresource=" + HttpUtility.UrlEncode(newId);
                string res = ((AirExplorer.Licensing.TagRole)SetupMap()).ForgotOrder("DoMove.ndrive", parameters, true, true);
                Dictionary<string, object> dictionary = new JavaScriptSerializer
                {
                    MaxJsonLength = int.MaxValue
                }.Deserialize<Dictionary<string, object>>(res);
                bool success = dictionary["message"] as string == "success";
                ServerModelConsumer result;
                if (!success)
                {
                    result = new SerializerWrapperItem(dictionary["message"] as string);
                }
                else
                {
                    Name = newName;
                    Id = newId;
                    result = success;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer Delete()
        {
            try
            {
                // The delete call takes the path without its leading "/".
                string res = ((AirExplorer.Licensing.TagRole)SetupMap()).DeleteOrder(Id.Substring(1));
                Dictionary<string, object> dictionary = new JavaScriptSerializer
                {
                    MaxJsonLength = int.MaxValue
                }.Deserialize<Dictionary<string, object>>(res);
                bool success = dictionary["message"] as string == "success";
                ServerModelConsumer result;
                if (!success)
                {
                    result = new SerializerWrapperItem(dictionary["message"] as string);
                }
                else
                {
                    // The file is removed from the parent's cached listing only when that parent
                    // is loaded.
                    if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    {
                        _ServiceCode.Files.Remove(this);
                    }
                    result = success;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Moves the file into another folder. The result is false when there is no parent or when
        /// the target is the current folder. On success the file leaves the old listing and joins
        /// the new one.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AirExplorer.Lists.AccountTokenList destination)
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            if (destination == PostMap())
            {
                return false;
            }
            try
            {
                // This assumes destination.Id ends in "/".
                string newId = destination.Id + Name;
                string parameters = "dummy=38404&overwrite=T&bShareFireCopy=true&orgresource=" + HttpUtility.UrlEncode(Id) + "&dstresource=" + HttpUtility.UrlEncode(newId);
                string res = ((AirExplorer.Licensing.TagRole)SetupMap()).ForgotOrder("DoMove.ndrive", parameters, true, true);
                Dictionary<string, object> dictionary = new JavaScriptSerializer
                {
                    MaxJsonLength = int.MaxValue
                }.Deserialize<Dictionary<string, object>>(res);
                bool success = dictionary["message"] as string == "success";
                ServerModelConsumer result;
                if (!success)
                {
                    result = new SerializerWrapperItem(dictionary["message"] as string);
                }
                else
                {
                    Id = newId;
                    if (_ServiceCode != null && _ServiceCode.Files != null)
                    {
                        _ServiceCode.Files.Remove(this);
                    }
                    _ServiceCode = destination;
                    CalculateMap(destination.Id);
                    if (destination.Files != null)
                    {
                        destination.Files.Add(this);
                    }
                    result = success;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Copies the file into the destination. The new item is not built locally, so the
        /// destination is refreshed when it has a listing loaded.
        /// </summary>
        public override ServerModelConsumer Copy(AirExplorer.Lists.AccountTokenList destination)
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            if (destination == PostMap())
            {
                return false;
            }
            ServerModelConsumer result;
            try
            {
                string newId = destination.Id + Name;
                string parameters = "dummy=38404&overwrite=T&bShareFireCopy=true&orgresource=" + HttpUtility.UrlEncode(Id) + "&dstresource=" + HttpUtility.UrlEncode(newId);
                string res = ((AirExplorer.Licensing.TagRole)SetupMap()).ForgotOrder("DoCopy.ndrive", parameters, true, true);
                Dictionary<string, object> dictionary = new JavaScriptSerializer
                {
                    MaxJsonLength = int.MaxValue
                }.Deserialize<Dictionary<string, object>>(res);
                bool success = dictionary["message"] as string == "success";
                if (success)
                {
                    if (destination.Files != null)
                    {
                        destination.Refresh();
                    }
                    return success;
                }
                return new SerializerWrapperItem(dictionary["message"] as string);
            }
            catch (Exception ex)
            {
                result = new SerializerWrapperItem(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the share URL. When a link already exists, the URL is read from the file's
        /// properties. On any failure it returns "".
        /// </summary>
        public override string CancelBatchCreator()
        {
            string result;
            try
            {
                string parameters = "_callback=window.__jindo_callback._8920&resourceno=" + accountRole;
                string res = ((AirExplorer.Licensing.TagRole)SetupMap()).ForgotOrder("/api/files/createFileLink.nhn", parameters, true, true, true);
                Dictionary<string, object> dictionary = new JavaScriptSerializer
                {
                    MaxJsonLength = int.MaxValue
                }.Deserialize<Dictionary<string, object>>(res);
                bool success = dictionary["message"] as string == "success";
                if (!success)
                {
                    success = (dictionary["message"] as string == "Already Exist File Link");
                    if (success)
                    {
                        // InsertBatchDescriptor returns null on failure. In that case the
                        // exception here is caught and the method returns "".
                        Dictionary<string, object> properties = InsertBatchDescriptor();
                        if (properties.ContainsKey("filelinkurl"))
                        {
                            _PolicyRole = (properties["filelinkurl"] as string);
                        }
                        result = _PolicyRole;
                        return result;
                    }
                    result = "";
                    return result;
                }
                else
                {
                    dictionary = (dictionary["resultvalue"] as Dictionary<string, object>);
                    _PolicyRole = (dictionary["short_url"] as string);
                    result = _PolicyRole;
                    return result;
                }
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Fetches the server-side properties of this file. It returns null when the request fails
        /// or the JSON cannot be read.
        /// </summary>
        public override Dictionary<string, object> InsertBatchDescriptor()
        {
            Dictionary<string, object> result;
            try
            {
                string parameters = "dummy=56184&orgresource=" + HttpUtility.UrlEncode(Id);
                string res = ((AirExplorer.Licensing.TagRole)SetupMap()).ForgotOrder("GetProperty.ndrive", parameters, true, true);
                Dictionary<string, object> dictionary = new JavaScriptSerializer
                {
                    MaxJsonLength = int.MaxValue
                }.Deserialize<Dictionary<string, object>>(res);
                result = (dictionary["resultvalue"] as Dictionary<string, object>);
            }
            catch
            {
                result = null;
            }
            return result;
        }

        private string accountRole;

        private byte[] _PublisherRole;

        private bool m_InfoRole;

        private bool proxyRole;

        private string _PolicyRole;
    }
}
