/*
 * Models a remote folder node and keeps a local cache of its child folders and files. A folder can
 * be built from a node's JSON property map, from an id alone, which fetches metadata at once, or
 * from an id and name with no request. Refresh reloads the folder's own metadata, then pages
 * through its children using the server's nextToken, and AddItem turns each entry into an
 * AmazonFolder or AmazonFile. Rename, Move, CreateSubfolder and Delete each send one authenticated
 * request. They then either reparse the returned node or adjust the parents' cached lists so the
 * local tree follows the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudAmazon;
using Items;
using CloudUploads;

namespace Folders
{
    class AmazonFolder : CloudClient.Model.ICloudFolder
    {

        /// <summary>
        /// Only the id-and-name constructor sets this, and it also seeds Name from it; the other
        /// constructors leave it null.
        /// </summary>
        private String nameHint;
        /// <summary>
        /// Raw map from the last ParseProperties call, replaced whole each time the node is
        /// reparsed.
        /// </summary>
        private Dictionary<string, object> _properties;

        /// <summary>
        /// This constructor only stores the id and name hint and does not contact the server, so
        /// the dates stay unset.
        /// </summary>
        public AmazonFolder(String id, String nameHint, CloudProviderAmazon provider)
        {
            _Parent = null;
            this.CloudProvider = provider;
            Id = id;
            this.nameHint = nameHint;
            Name = nameHint;
        }
        /// <summary>
        /// The constructor makes a request itself, and network or parse failures reach the caller
        /// because LoadMetadata rethrows them.
        /// </summary>
        public AmazonFolder(String id, CloudProviderAmazon provider)
        {
            _Parent = null;
            this.CloudProvider = provider;
            this.Id = id;
            LoadMetadata();
        }
        /// <summary>
        /// Children created by AddItem come through here. They share the parent's provider and
        /// already have a parent object, so Rename, Move and Delete are allowed on them.
        /// </summary>
        public AmazonFolder(Dictionary<String, object> properties, ICloudFolder parent)
        {

            _Parent = parent;
            this.CloudProvider = parent.CloudProvider;

            ParseProperties(properties);
        }
        /// <summary>
        /// No parent object is set, so Rename, Move and Delete return false until FullPath creates
        /// one from Parent_Id.
        /// </summary>
        public AmazonFolder(Dictionary<String, object> properties, CloudProviderAmazon provider)
        {

            _Parent = null;
            this.CloudProvider = provider;

            ParseProperties(properties);
        }

        /// @cond PRIVATE

        public override string FullPath
        {
            get
            {
                // Missing ancestors are built on demand. Each new AmazonFolder made from Parent_Id
                // fetches its own metadata, so the first call costs one request per ancestor and
                // later calls reuse _Parent. The walk stops at a node with no parents. If the root
                // has no name, its Name is empty, so folder b inside a inside the root gives /a/b.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new AmazonFolder(Parent_Id, (CloudProviderAmazon)CloudProvider);
                }

                if (_Parent != null)
                    return ((IFileSystemItem)_Parent).FullPath + "/" + Name;

                return Name;
            }
        }




        /// @endcond

        private void ParseProperties(Dictionary<String, object> d)
        {
            // Maps a node's JSON onto this object. A missing name becomes empty, but id,
            // created_date and modified_date are read directly, so a map without any of them
            // throws KeyNotFoundException. Only the first entry of parents is kept as Parent_Id.
            _properties = d;
            if (d.ContainsKey("name"))
            {
                this.Name = (String)d["name"];
            }
            else
            {
                this.Name = "";
            }

            this.Id = (String)d["id"];

            if (d.ContainsKey("parents"))
            {
                if (((ArrayList)d["parents"]).Count > 0)
                    this.Parent_Id = ((ArrayList)d["parents"])[0] as String;
                else
                    this.Parent_Id = null;
            }
            else
                this.Parent_Id = null;
            DateTime uDT;
            // RoundtripKind turns a trailing Z into a UTC DateTime. An unparsable or null date
            // leaves uDT at DateTime.MinValue instead of throwing.
            DateTime.TryParse((String)d["created_date"], null, DateTimeStyles.RoundtripKind, out uDT);
            this.CreatedTime = uDT;


            DateTime.TryParse((String)d["modified_date"], null, DateTimeStyles.RoundtripKind, out uDT);
            this.UpdatedTime = uDT;


            // Size changes only when the map carries it; otherwise the previous value stays.
            if (d.ContainsKey("size"))
            {
                this.Size = long.Parse(d["size"].ToString());
            }
        }

        /// <summary>
        /// Turns one child entry into an object according to its kind, and drops entries that are
        /// neither FOLDER nor FILE. When no lists are passed in, it appends to this folder's own
        /// SubDirectories and Files, which is how CreateSubfolder adds its new folder.
        /// </summary>
        private void AddItem(Dictionary<String, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {

            if (folders == null)
                folders = this.SubDirectories;

            if (files == null)
                files = this.Files;

            if ((String)folderOrFile["kind"] == "FOLDER")
            {
                AmazonFolder newFolder = new AmazonFolder(folderOrFile, (ICloudFolder)this);
                folders.Add(newFolder);
            }
            else if ((String)folderOrFile["kind"] == "FILE")
            {

                AmazonFile newFile = new AmazonFile(folderOrFile, (ICloudFolder)this);
                files.Add(newFile);
            }

        }

        private void LoadMetadata()
        {

            // Fetches this node's metadata with tempLink=true and reparses it; any failure is
            // rethrown to the caller.
            WebClient wClient = new WebClient();
            String response = "";
            try
            {

                String nodeId = this.Id;
                wClient.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                wClient.Encoding = Encoding.UTF8;
                response = wClient.DownloadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + nodeId + "?tempLink=true");

                JavaScriptSerializer js = new JavaScriptSerializer();
                js.MaxJsonLength = int.MaxValue;
                var dict = js.Deserialize<Dictionary<String, Object>>(response);
                ParseProperties(dict);

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Reloads this folder's metadata, then gathers all children into fresh lists and publishes
        /// them only after the last page. A failure midway therefore leaves the cached lists as
        /// they were, logs the folder name and returns false.
        /// </summary>
        public override bool Refresh()
        {

            String response = "";
            
            try
            {
                LoadMetadata();

                String marker = "";
                String queryParams = "";

                List<ICloudFolder> folders = new List<ICloudFolder>();
                List<ICloudFile> files = new List<ICloudFile>();

                JavaScriptSerializer js = new JavaScriptSerializer();
                js.MaxJsonLength = int.MaxValue;
                do
                {
                    using (WebClient wClient = new WebClient())
                    {    
                        // Asks for all asset kinds but filters out shared nodes and keeps only
                        // trashable ones; %2C is an encoded comma separating the two filters.
                        queryParams = "?asset=ALL&filters=isShared:FALSE%2CisTrashable:TRUE";
                        // The first page is requested without a token, and later pages pass the
                        // previous nextToken. For example, a reply with nextToken t1 makes the
                        // next request end in &startToken=t1. A reply without nextToken sets
                        // marker to empty and ends the loop.
                        if (marker.Length > 0)
                            queryParams = queryParams + "&startToken=" + marker;

                        wClient.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                        wClient.Encoding = Encoding.UTF8;
                        response = wClient.DownloadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + this.Id + "/children" + queryParams);

                        var dict = js.Deserialize<Dictionary<String, Object>>(response);

                        // A reply with no data array stops paging and publishes whatever earlier
                        // pages collected, and this still counts as success.
                        if (dict.ContainsKey("data") == false)
                        {
                            this.SubDirectories = folders;
                            this.Files = files;
                            return true;
                        }

                        var data = (ArrayList)dict["data"];


                        foreach (var item in data)
                        {
                            var folderOrFile = (Dictionary<String, object>)item;
                            AddItem(folderOrFile, folders, files);



                        }

                        if (dict.ContainsKey("nextToken"))
                            marker = dict["nextToken"] as String;
                        else
                            marker = "";

                    }

                } while (marker.Length > 0);

                this.SetSubDirectories(folders);
                this.SetFiles(files);

            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.Error, "Refresh is error, path:" + this.Name);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Only a folder with a parent object can be renamed. The name is wrapped in quotes and
        /// sent in a PATCH body, so Docs becomes {"name": "Docs"}. The returned node is reparsed so
        /// that Name follows the server.
        /// </summary>
        public override CloudResult Rename(String newName)
        {

            if (_Parent == null)
                return false;

            WebClient wClient = new WebClient();

            try
            {
                newName = "\"" + newName + "\"";
                String data = "{\"name\": " + newName + "}";

                wClient.Encoding = Encoding.UTF8;
                wClient.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                String response = wClient.UploadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + this.Id, "PATCH", data);

                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                jsSerializer.MaxJsonLength = int.MaxValue;
                var dict = jsSerializer.Deserialize<Dictionary<String, Object>>(response);
                ParseProperties(dict);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Refused when there is no parent object or when destination is the current Parent. The
        /// reply is reparsed, which updates Parent_Id, and the cached lists are adjusted only where
        /// they are already loaded.
        /// </summary>
        public override CloudResult Move(ICloudFolder destination)
        {

            if (_Parent == null)
                return false;

            if (destination == Parent)
                return false;

            WebClient wClient = new WebClient();

            try
            {
                // The node is added under destination's children and unlinked from its old parent.
                // With Parent_Id p1 and Id n1, the body is {"fromParent":"p1", "childId":"n1"}.
                String data = "{\"fromParent\":" + "\"" + Parent_Id + "\", " +
                                 "\"childId\":" + "\"" + this.Id + "\"}";

                wClient.Encoding = Encoding.UTF8;
                wClient.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                String response = wClient.UploadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + destination.Id + "/children", "POST", data);
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                jsSerializer.MaxJsonLength = int.MaxValue;
                var dict = jsSerializer.Deserialize<Dictionary<String, Object>>(response);
                ParseProperties(dict);
                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove((ICloudFolder)this);

                _Parent = destination;
                if (destination.SubDirectories != null)
                    destination.SubDirectories.Add((ICloudFolder)this);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// If the cached list already holds a subfolder with this name, the call counts as success
        /// and sends no request. Otherwise a FOLDER node is created with this Id as its parent, and
        /// the returned node is appended to SubDirectories through AddItem.
        /// </summary>
        public override CloudResult CreateSubfolder(String name)
        {

            if (GetSubfolderByName(name) != null)
                return true;

            WebClient wClient = new WebClient();

            try
            {
                String data = "{\"name\": \"" + name + "\", \"kind\": \"FOLDER\", \"parents\": [\"" + this.Id + "\"]}";
                wClient.Encoding = Encoding.UTF8;
                wClient.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                String response = wClient.UploadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes?resource=metadata", "POST", data);

                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                jsSerializer.MaxJsonLength = int.MaxValue;
                var dict = jsSerializer.Deserialize<Dictionary<String, Object>>(response);

                AddItem(dict);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Refused when there is no parent object. The node is sent to trash with an empty POST
        /// instead of being removed outright, and is then dropped from the parent's cached
        /// SubDirectories if those are loaded.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            WebClient wcli = new WebClient();
            try
            {
                wcli.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                wcli.UploadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/trash/" + this.Id, "POST", "");

                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove((ICloudFolder)this);

                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool HasSubfolder(String name)
        {
            ICloudFolder subFolderByName = this.GetSubfolderByName(name);
            return subFolderByName != null;
        }

        internal bool HasFile(String name)
        {
            ICloudFile fileByName = this.GetFileByName(name);
            return fileByName != null;
        }

        public override CloudResult Copy(ICloudFolder destination)
        {

            try
            {
                if (Files == null || SubDirectories == null)
                    this.Refresh();

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// If Files has never been filled, Refresh runs first. Its result is not checked, and the
        /// uploader is built either way with this folder as the target.
        /// </summary>
        public override IUploader CreateUploader(Stream file, String destinationName, long fileSize, DateTime createDate, DateTime modifyDate, String mimeType)
        {
            if (this.Files == null)
                this.Refresh();

            AmazonMultipartUploader newUPloader = new AmazonMultipartUploader(this, file, destinationName, fileSize, createDate, modifyDate);
            return newUPloader;
        }

        /// <summary>
        /// Opens a fixed drive page, not one built from Id, and ignores a failure to start the
        /// browser.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.amazon.com/drive/v1/gotoDriveFolder/");
            }
            catch
            {
            }
        }
        public override String GetShareLink()
        {
            return "";
        }
    }
}
