/*
 * Represents one folder of the cloud drive and keeps it in step with the service's metadata
 * endpoint through WebClient requests that carry the provider's access token. A folder is built
 * from an id (fetching its own metadata), from an id and a name, or from a deserialized JSON
 * dictionary, which SetAmazonFolder maps onto the inherited Name, Id, Parent_Id, times and Size.
 * Refresh pages through the children and turns each entry into a sub-folder or a file via
 * AddAmazonFolderOrFile. Rename, Move, CreateSubfolder and Delete each send one request and then
 * update the local tree; Rename, Move and Delete return false before any request when _Parent is
 * null.
 */
using CloudAmazon;
using CloudClient.Export;
using CloudClient.Model;
using AmazonFiles;
using G8;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Net;
using System.Web.Script.Serialization;
using System.IO;
using System.Windows.Forms;

namespace AmazonFolders
{
    class AmazonFolder : ICloudFolder
    {
        /// <summary>
        /// Set only by the id-and-name constructor; the other constructors leave it null.
        /// </summary>
        String Name_Folder;

        /// <summary>
        /// Builds the folder without a request and without a parent object, so FullPath yields just
        /// this name unless Parent_Id gets set later.
        /// </summary>
        public AmazonFolder(string id, string name, CloudProviderAmazon amz)
        {
            _Parent = null;

            CloudProvider = amz;
            Id = id;
            Name_Folder = name;
            Name = name;
        }

        /// <summary>
        /// Fetches the folder's metadata at once, so this constructor blocks on a network call and
        /// lets any request or parse error reach the caller.
        /// </summary>
        public AmazonFolder(string id, CloudProviderAmazon amz)
        {
            _Parent = null;

            CloudProvider = amz;
            Id = id;
            Refresh_FolderInfo();
        }

        /// <summary>
        /// Constructor used while listing children: the provider is taken from the parent, which
        /// must therefore be an AmazonFolder, or the cast throws.
        /// </summary>
        public AmazonFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            CloudProvider = ((AmazonFolder)parent).CloudProvider;
            SetAmazonFolder(properties);
        }

        /// <summary>
        /// Same mapping as above for an entry with no parent object; FullPath later loads the
        /// parent from Parent_Id if one was found.
        /// </summary>
        public AmazonFolder(Dictionary<string, object> properties, CloudProviderAmazon amz)
        {
            _Parent = null;

            CloudProvider = amz;
            SetAmazonFolder(properties);
        }

        /// <summary>
        /// Builds the path by recursion up the parent chain, joining names with a separator string.
        /// When only Parent_Id is known, the parent is fetched and cached in _Parent, so the first
        /// call can cost one metadata request per ancestor. For a child b under a root a, the
        /// result is a, the separator, then b.
        /// </summary>
        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null){
                    _Parent = new AmazonFolder(Parent_Id, (CloudProviderAmazon)CloudProvider);
                }

                if (_Parent != null)
                    return _Parent.FullPath + Globalization.GetString(94) + Name;

                return Name;
            }
        }


        /// <summary>
        /// Name falls back to an empty string when its key is absent, but the id key is read
        /// without a check, so an entry lacking it throws. Only the first element of the parents
        /// array becomes Parent_Id; an empty array or a missing key gives null.
        /// </summary>
        private void SetAmazonFolder(Dictionary<string, object> properties)
        {
            if (properties.ContainsKey(Globalization.GetString(220)))
                Name = (string)properties[Globalization.GetString(220)];
            else
                Name = "";
            Id = (string)properties[Globalization.GetString(232)];

            if (properties.ContainsKey(Globalization.GetString(240)))
            {
                ArrayList parents = CloudProviderAmazon.AsArrayList(properties[Globalization.GetString(240)]);
                if (parents.Count > 0)
                    Parent_Id = parents[0] as string;
                else
                    Parent_Id = null;
            }
            else
                Parent_Id = null;

            // On a parse failure TryParse leaves time at DateTime.MinValue, so a bad timestamp
            // becomes that value instead of throwing; RoundtripKind keeps the UTC or local kind
            // the string's offset indicates. The timestamp keys must exist, since they are indexed
            // directly.
            DateTime time;
            DateTime.TryParse((String)properties[Globalization.GetString(258)], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
            CreatedTime = time;

            DateTime.TryParse((String)properties[Globalization.GetString(284)], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
            UpdatedTime = time;

            // Size is only set when the entry carries it; parsing through ToString accepts
            // whichever numeric type the serializer produced.
            if (properties.ContainsKey(Globalization.GetString(312)))
            {
                Size = long.Parse(properties[Globalization.GetString(312)].ToString());
            }
        }

        /// <summary>
        /// Sorts one entry by its kind field into the given lists; without lists it adds to the
        /// live SubDirectories and Files, which CreateSubfolder relies on. Entries of any other
        /// kind are dropped.
        /// </summary>
        private void AddAmazonFolderOrFile(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null)
                folders = SubDirectories;
            if (files == null)
                files = Files;

            if ((string)folderOrFile[Globalization.GetString(690)] == Globalization.GetString(702))
            {
                var folder = new AmazonFolder(folderOrFile, this);

                folders.Add(folder);
            }
            else if ((string)folderOrFile[Globalization.GetString(690)] == Globalization.GetString(718))
            {
                var file = new AmazonCloudFile(folderOrFile, this);

                files.Add(file);
            }
        }

        /// <summary>
        /// Re-reads this folder's metadata by id and reapplies it through SetAmazonFolder; errors
        /// are rethrown, so the id constructor and Refresh see them.
        /// </summary>
        private void Refresh_FolderInfo()
        {
            using (var client = new WebClient())
            {
                string resultString = "";

                try
                {
                    var theId = Id;

                    client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + ((CloudProviderAmazon)CloudProvider).GetAccessToken());
                    client.Encoding = Encoding.UTF8;
                    resultString = client.DownloadString(((CloudProviderAmazon)CloudProvider).MetadataUrl + Globalization.GetString(0) + theId + Globalization.GetString(730));
            
                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    var result = serializer.Deserialize<Dictionary<string, object>>(resultString);

                    SetAmazonFolder(result);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Refreshes the folder's own metadata, then lists its children page by page until a
        /// response carries no page token. Children are collected into new lists and only put in
        /// place once listing ends, so a failure halfway keeps the old SubDirectories and Files and
        /// returns false after logging.
        /// </summary>
        public override bool Refresh()
        {
            string resultString = "";

            try
            {
                Refresh_FolderInfo();
                    
                string nextPageToken = "";
                
                List<ICloudFolder> newFolders = new List<ICloudFolder>();
                List<ICloudFile> newFiles = new List<ICloudFile>();

                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

                do
                {
                    using (var client = new WebClient())
                    {
                        // The first request carries only the base query; later ones append the
                        // token taken from the previous response.
                        var parameters = Globalization.GetString(778);
                        if (nextPageToken.Length > 0)
                            parameters += (Globalization.GetString(844) + nextPageToken);
                        
                        client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + ((CloudProviderAmazon)CloudProvider).GetAccessToken());
                        client.Encoding = Encoding.UTF8;
                        resultString = client.DownloadString(((CloudProviderAmazon)CloudProvider).MetadataUrl + Globalization.GetString(0) + Id + Globalization.GetString(476) + parameters);
                        var result = serializer.Deserialize<Dictionary<string, object>>(resultString);

                        // A response without the children key ends the listing at once: the pages
                        // gathered so far are assigned directly to the properties, without
                        // SetSubDirectories and SetFiles.
                        if (! result.ContainsKey(Globalization.GetString(872)))
                        {
                            SubDirectories = newFolders;
                            Files = newFiles;
                            return true;
                        }

                        foreach (Dictionary<string, object> folderOrFile in CloudProviderAmazon.AsArrayList(result[Globalization.GetString(872)]))
                        {
                            AddAmazonFolderOrFile(folderOrFile, newFolders, newFiles);
                        }

                        // An absent key resets the token to empty, which ends the do-while loop.
                        if (result.ContainsKey(Globalization.GetString(884)))
                            nextPageToken = result[Globalization.GetString(884)] as string;
                        else
                            nextPageToken = "";
                    }
                } while (nextPageToken.Length > 0);

                SetSubDirectories(newFolders);
                SetFiles(newFiles);
            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.Error, Globalization.GetString(906) + Name);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Sends the new name inside a JSON body to this folder's metadata URL and applies the
        /// returned metadata, so Name reflects what the service stored. Returning a bool relies on
        /// its implicit conversion to CloudResult; exceptions become a CloudResultError carrying
        /// the message.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            if (_Parent == null)
                return false;

            using (var client = new WebClient()) {
                try
                {
                    newName = Globalization.GetString(324) + newName + Globalization.GetString(324);
                    string json = Globalization.GetString(330) + newName + Globalization.GetString(352);

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + ((CloudProviderAmazon)CloudProvider).GetAccessToken());

                    string resultString = client.UploadString(((CloudProviderAmazon)CloudProvider).MetadataUrl + Globalization.GetString(0) + Id, Globalization.GetString(358), json);

                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    var result = serializer.Deserialize<Dictionary<string, object>>(resultString);
                    SetAmazonFolder(result);

                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        /// <summary>
        /// Refuses roots and a move onto the current Parent. The body names the old Parent_Id and
        /// this folder's Id and is sent to the target's children URL. After the reply is applied,
        /// the folder leaves the old parent's cached list and joins the target's, each only where
        /// that list is already loaded.
        /// </summary>
        public override CloudResult Move(ICloudFolder parent)
        {
            if (_Parent == null)
                return false;

            if (parent == Parent)
                return false;

            using (var client = new WebClient())
            {
                try
                {
                    string json = Globalization.GetString(398) + Parent_Id + Globalization.GetString(434)
                        + Id + Globalization.GetString(468);
                     client.Encoding = Encoding.UTF8;
                     client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + ((CloudProviderAmazon)CloudProvider).GetAccessToken());

                     string resultString = client.UploadString(((CloudProviderAmazon)CloudProvider).MetadataUrl + Globalization.GetString(0) + parent.Id + Globalization.GetString(476), Globalization.GetString(498), json);

                     var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                     var result = serializer.Deserialize<Dictionary<string, object>>(resultString);

                     SetAmazonFolder(result);

                     if (_Parent != null && _Parent.SubDirectories != null)
                         _Parent.SubDirectories.Remove(this);

                     _Parent = parent;
                     if (parent.SubDirectories != null)
                         parent.SubDirectories.Add(this);

                     return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        /// <summary>
        /// An existing child with the same name counts as success without a request. The created
        /// entry goes into the live SubDirectories through AddAmazonFolderOrFile's defaults. Any
        /// failure returns plain false, without the message the other operations pass on.
        /// </summary>
        public override CloudResult CreateSubfolder(string name)
        {
            if (GetSubfolderByName(name) != null)
                return true;

            using (var client = new WebClient())
            {
                try
                {
                    string json = Globalization.GetString(972) + name + Globalization.GetString(996)
                        + Id + Globalization.GetString(1062);
                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + ((CloudProviderAmazon)CloudProvider).GetAccessToken());

                    string resultString = client.UploadString(((CloudProviderAmazon)CloudProvider).MetadataUrl + Globalization.GetString(1072), Globalization.GetString(498), json);

                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    var result = serializer.Deserialize<Dictionary<string, object>>(resultString);
                    AddAmazonFolderOrFile(result);

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Roots are refused. The request uses its own URL path with an empty body; on success the
        /// folder is only removed from the parent's cached list, and this object itself stays as it
        /// is.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            using (var client = new WebClient())
            {
                try
                {
                    client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + ((CloudProviderAmazon)CloudProvider).GetAccessToken());

                    client.UploadString(((CloudProviderAmazon)CloudProvider).MetadataUrl + Globalization.GetString(372) + Id, Globalization.GetString(388), "");

                    if (_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);

                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        public override CloudResult Copy(ICloudFolder target)
        {
            try
            {
                if (Files == null || SubDirectories == null)
                    Refresh();

                return false;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }


        /// <summary>
        /// Loads the listing first when Files has not been filled, then binds a
        /// MultipartFileUploader to this folder with the stream, name, size and both timestamps.
        /// </summary>
        public override IUploader CreateUploader(Stream stream, string name, Int64 size, DateTime CreationTime, DateTime UpdateTime, string hash = "")
        {
            if (Files == null)
                Refresh();

            return new MultipartFileUploader(this, stream, name, size, CreationTime, UpdateTime);
        }

        /// <summary>
        /// Launch failures are swallowed, so nothing is reported when no browser opens.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            try
            {
                Process.Start(Globalization.GetString(1086));
            }
            catch {
            }
        }

        public override string GetShareLink()
        {
            return "";
        }
    }
}
