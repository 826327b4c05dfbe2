/*
 * Builds an in-memory folder tree from node records that a fetch request returns as JSON. Refresh
 * sends the request through the provider, and ParseFolderResponse reloads the provider's shared
 * key map before handing the grouped nodes to LoadChildren. LoadChildren loads this folder's own
 * node with LoadNode, which decrypts the node key and the name, and then builds child folders and
 * files from the parent lookup. Rename, Move, CreateSubfolder and Delete each send one action
 * request and then patch the local tree. LoadNode sets nodeKey and encryptedKey, and Rename later
 * depends on both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using App.Mega.Files;
using CloudClient.Export;
using CloudClient.Model;
using CloudMega;
using qx;
using t3;
using ui;
using WV;
using MegaCrypto;
using Extensions;

namespace CloudMega {
	
	class MegaFolder : ICloudFolder{
		/// <summary>
		/// Appended in brackets to the name of a node that has no parent id, unless that node's
		/// type is 4.
		/// </summary>
		string ownerLabel;
		/// <summary>
		/// Key text as parsed on the first LoadNode that finds a "k" field. Later loads keep it,
		/// and Rename sends it back unchanged.
		/// </summary>
		string encryptedKey;
		string encryptedAttributes;
		/// <summary>
		/// Decrypted node key. Rename uses it to encrypt the new attributes, so it is only set once
		/// a node with a "k" field has been loaded.
		/// </summary>
		byte[] nodeKey;
		
		public MegaFolder (string id, string label, CloudProviderMega provider, List<System.Linq.ILookup<string, object>> indexedNodes) {
			_Parent = null;
			base.CloudProvider = provider;
			Id = id;
			// The label must be set before LoadChildren, because LoadNode reads it to decorate the
			// root's name.
			ownerLabel = label;
			SubDirectories = new List<ICloudFolder>();
			Files = new List<ICloudFile>();
			LoadChildren(indexedNodes);
		}
		
		public MegaFolder (string id, CloudProviderMega provider) {
			_Parent = null;
			base.CloudProvider = provider;
			Id = id;
			// Without lookups, the folder and its whole subtree are fetched and parsed over the
			// network.
			Refresh();
		}
		
		public MegaFolder (string id, List<System.Linq.ILookup<string, object>> indexedNodes, ICloudFolder parent) {
			_Parent = parent;
			Id = id;
			// The parent must be a MegaFolder, otherwise this cast throws.
			base.CloudProvider = ((MegaFolder)parent).CloudProvider;
			SubDirectories = new List<ICloudFolder>();
			Files = new List<ICloudFile>();
			LoadChildren(indexedNodes);
		}
		
		public override string FullPath {
			get {
				// A parent that is known only by id is created lazily, and that constructor
				// triggers a network Refresh.
				if (_Parent == null && Parent_Id != null && Parent_Id != "") {
					_Parent = new MegaFolder(Parent_Id, (CloudProviderMega)base.CloudProvider);
				}
				if (_Parent != null) {
					// Example: a parent path "Docs" and the name "Work" give "Docs/Work". A folder
					// without a parent returns just its name.
					return this._Parent.FullPath + "/" + this.Name;
				} else {
					return this.Name;
				}
			}
		}

		
		internal ICloudFolder GetRootFolder () {
			ICloudFolder folder = this;
			// Follows the Parent links until one is null and returns the last folder reached.
			while (folder.Parent != null) {
				folder = folder.Parent;
			}
			return folder;
		}
		
		void LoadNode (Dictionary<string, object> node) {
			Id = (string)node["h"];
			Parent_Id = (string)node["p"];
			// The same timestamp is used for both the created and the updated time.
			int timestamp = (int)node["ts"];
			CreatedTime = EncodingHelper.timestamp_to_datetime(timestamp);
			UpdatedTime = EncodingHelper.timestamp_to_datetime(timestamp);
			encryptedAttributes = (string)node["a"];
			if (node.ContainsKey("k")) {
				string keyString = (string)node["k"];
				// Example: for k = "u1:K1/u2:K2" the text is cut at "/" to "u1:K1", and the part
				// after the first ':' gives "K1" with owner handle "u1".
				if (keyString.Contains("/")) {
					keyString = keyString.Substring(0, keyString.IndexOf("/"));
				}
				keyString = keyString.Substring(((string)node["k"]).IndexOf(':') + 1);
				string ownerHandle;
				if (keyString.Length == 0) {
					ownerHandle = "";
				} else {
					ownerHandle = ((string)node["k"]).Substring(0, ((string)node["k"]).IndexOf(':'));
				}
				string userHandle = (string)node["u"];
				byte[] masterKey = ((CloudProviderMega)base.CloudProvider).GetMasterKey();
				// When the key belongs to another owner, the owner's shared key is looked up, with
				// one forced reload of the map on a miss. If no shared key is found, the master
				// key is used as it is.
				if (ownerHandle.Length > 0 && ownerHandle != userHandle) {
					string sharedKey;
					var hasSharedKey = false;
					if (((CloudProviderMega)base.CloudProvider).SharedKeyMap.TryGetValue(ownerHandle, out sharedKey)) {
						hasSharedKey = true;
					} else {
						((CloudProviderMega)base.CloudProvider).ForceReloadSharedKeyMap();
						if (((CloudProviderMega)base.CloudProvider).SharedKeyMap.TryGetValue(ownerHandle, out sharedKey)) {
							hasSharedKey = true;
						}
					}
					if (hasSharedKey) {
						masterKey = CryptoHelper.decrypt_key_new(sharedKey, masterKey);
					}
				}
				nodeKey = CryptoHelper.decrypt_key_new (keyString, masterKey);
				var attributes = CryptoHelper.decrypt_attr (EncodingHelper.FromUrlSafeBase64 (encryptedAttributes), nodeKey);
				// The name is the "n" field of the decrypted "MEGA{...}" attribute text.
				Name = new Regex("MEGA{(?:\"lbl\":\\d+,)?\"n\":\\s*\"([^\"]+)\"(}|,)").Match(attributes).Result("${1}");
				if (encryptedKey == null) {
					encryptedKey = keyString;
				}
			} else {
				encryptedKey = "";
				if ((int)node["t"] == 4) {
					Name = Utils.GetGlobalizationString ("MegaRootAccount");
				} else {
					Name = "VIRTUAL";
				}
			}
			if (node.ContainsKey("s")) {
				// Parsing through ToString accepts whichever numeric type the deserializer
				// produced.
				Size = long.Parse (node["s"].ToString ());
			}
			if (Parent_Id == null || Parent_Id.Length == 0) {
				if (ownerLabel != null && (int)node["t"] != 4) {
					Name = Name + " (" + ownerLabel + ")";
				} else {
					// For an unlabeled top-level node, the provider's root with the same id, if
					// there is one, supplies the display name.
					var rootFolder = ((CloudProviderMega)base.CloudProvider).FindRootById(Id);
					if (rootFolder != null) {
						Name = rootFolder.Name;
					}
				}
			}
		}
		
		void LoadChildren (List<System.Linq.ILookup<string, object>> indexedNodes) {
			var folders = new List<ICloudFolder>();
			var files = new List<ICloudFile>();
			// Index 0 is used as the lookup by id and index 1 as the lookup by parent. An ILookup
			// returns an empty sequence for a missing key, so a folder without children just skips
			// the loop.
			var nodesById = indexedNodes[0];
			var nodesByParent = indexedNodes[1];
			// An empty id selects the first type 2 node and "VIRTUAL" the first type 4 node. Any
			// other id must exist in the id lookup, or First throws.
			if (Id.Length == 0) {
				var rootGroup = Enumerable.First(nodesById, keyValues => (int)(Enumerable.First(keyValues) as Dictionary<string, object>)["t"] == 2);
				LoadNode(Enumerable.First(rootGroup) as Dictionary<string, object>);
			} else if (Id == ("VIRTUAL")) {
				var accountGroup = Enumerable.First(nodesById, keyValues => (int)(Enumerable.First(keyValues) as Dictionary<string, object>)["t"] == 4);
				LoadNode(Enumerable.First(accountGroup) as Dictionary<string, object>);
			} else {
				var node = (Dictionary<string, object>) Enumerable.First(nodesById[Id]);
				LoadNode(node);
			}
			// Type 1 children are built recursively from the same lookups, so the entire subtree
			// is loaded eagerly. Type 0 children become files, and other types are skipped.
			foreach (Dictionary<string, object> child in nodesByParent[Id]) {
				var type = (int)child["t"];
				var handle = (string)child["h"];
				if (type == 1) {
					try {
						MegaFolder folder = new MegaFolder(handle, indexedNodes, this);
						folders.Add(folder);
					} catch {
						Log.Instance.DoLog(Log.LogImportance.Error, "DomosNodo: Carga de directorio (directory) no se ha podido realizar.");
					}
				} else if (type == 0) {
					try {
						MegaFile file = new MegaFile(child, this);
						files.Add(file);
					} catch {
						Log.Instance.DoLog(Log.LogImportance.Error, "DomosNodo: Carga de archivo (node) no se ha podido realizar.");
					}
				}
			}
			// The collected lists replace the current children only after every child has been
			// tried.
			SetSubDirectories(folders);
			SetFiles(files);
		}

		void ParseFolderResponse (string response) {
			// The lists are reset first, so they stay empty if parsing fails later.
			SubDirectories = new List<ICloudFolder>();
			Files = new List<ICloudFile>();
			var serializer = new JavaScriptSerializer();
			serializer.MaxJsonLength = Int32.MaxValue;
			serializer.MaxJsonLength = Int32.MaxValue;
			// The response is a JSON array whose first element holds the node list under "f". The
			// shared key map is refreshed from that element before the nodes are decrypted.
			var result = ((object[])serializer.DeserializeObject (response)) [0] as Dictionary<string, object>;
			((CloudProviderMega)base.CloudProvider).ReloadSharedKeyMap(result);
			var nodes = (object[])result["f"];
			LoadChildren(CloudProviderMega.GroupByKeys(nodes));
		}
		
		public override bool Refresh () {
			try {
				string str;
				// The request text is the same whatever the id. The full node list is fetched, and
				// this folder is then located within it by id.
				if (Id.Length == 0) {
					str = "[{\"a\":\"f\",\"c\":1,\"r\":1}]";
				} else {
					str = "[{\"a\":\"f\",\"c\":1,\"r\":1}]";
				}
				var response = ((CloudProviderMega)base.CloudProvider).DoMegaRequest(str);
				ParseFolderResponse(response);
			} catch {
				Log.Instance.DoLog(Log.LogImportance.Error, "Refresh/GetFiles en nodo " + (Name != null ? Name : ""));
				return false;
			}
			return true;
		}

		/// <summary>
		///     Cambia el nombre del elemento.
		/// </summary>
		/// <param name="name">Nuevo nombre del elemento.</param>
		public override CloudResult Rename (string name) {
			// A folder without a parent, i.e. a root, cannot be renamed.
			if (_Parent == null) {
				return false;
			}
			try {
				var attributes = CryptoHelper.encrypt_attr("{\"n\":\"" + name + "\"}", nodeKey);
				var request = "[{\"a\":\"a\",\"n\":\"" + Id + "\",\"attr\":\"" + EncodingHelper.ToUrlSafeBase64(attributes)
				              + "\"," + "\"key\":\"" + encryptedKey + "\",\"i\":\"" + "0"
				              + "\"}]";
				var response = ((CloudProviderMega)base.CloudProvider).DoMegaRequest(request);
				// Responses starting with "-" or with the looked-up string count as failure.
				if (response.StartsWith ("-") || response.StartsWith (StringLookup.GetString (2400))) {
					return false;
				} else {
					var serializer = new JavaScriptSerializer();
					serializer.MaxJsonLength = Int32.MaxValue;
					var result = serializer.DeserializeObject(response);
					try {
						// If the response carries a node record, the folder is reloaded from it.
						// Otherwise the new name is simply set locally.
						var dictionary = ((object[])result) [0] as Dictionary<string, object>;
						if (dictionary != null) {
							LoadNode(dictionary);
						} else {
							Name = name;
						}
					} catch {
						Name = name;
					}
					return true;
				}
			} catch (System.Exception ex) {
				// Exceptions become a CloudResultError carrying the message, whereas rejections by
				// the server return false.
				CloudResultError cloudResultError = new CloudResultError(ex.Message);
				return cloudResultError;
			}
		}

		/// <summary>
		///     Mueve el elemento a la carpeta indicada.
		/// </summary>
		public override CloudResult Move (ICloudFolder destinationFolder) {
			
			if (_Parent == null) {
				return false;
			}
			// Moving into the current parent is refused without a request. The check compares
			// references.
			if (destinationFolder == Parent) {
				return false;
			}
			try {
				var request = "[{\"a\":\"m\",\"n\":\"" + Id + "\",\"t\":\"" + destinationFolder.Id + "\",\"i\":\"0\"}]";
                var response = ((CloudProviderMega)base.CloudProvider).DoMegaRequest(request);
                if (response.StartsWith("-") || response.StartsWith("[-")) {
                    return false;
                }
                // The local tree is patched only after the server accepts the move: the folder
                // leaves the old parent's list and joins the destination's.
                if (_Parent != null && _Parent.SubDirectories != null) {
                    _Parent.SubDirectories.Remove(this);
                }
                _Parent = destinationFolder;
                if (destinationFolder.SubDirectories != null) {
                    destinationFolder.SubDirectories.Add(this);
                }
                return true;
			} catch (System.Exception ex) {
				CloudResultError cloudResultError = new CloudResultError(ex.Message);
				return cloudResultError;
			}
		}

		/// <summary>
		/// Crea un subdirectorio con el nombre indicado en este directorio.
		/// </summary>
		/// <param name="name">Nombre del subdirectorio.</param>
		public override CloudResult CreateSubfolder(string name)
		{
            // An existing subfolder with that name counts as success, and no request is sent.
            if (GetSubfolderByName(name) != null)
            {
                return true;
            }
            try
            {
                var attributesJson = "{\"n\":\"" + name + "\"}";
                // Each new folder gets a fresh key. Its attributes are encrypted with that key,
                // and the key itself is encrypted with the master key for the request.
                byte[] folderKey = CryptoHelper.prepare_key();
                byte[] attributes = CryptoHelper.encrypt_folder_attr(attributesJson, folderKey);
                byte[] encryptedFolderKey = CryptoHelper.encrypt_key(folderKey, ((CloudProviderMega)base.CloudProvider).GetMasterKey());
                var request = "[{\"a\":\"p\",\"t\":\"" + Id + "\",\"n\":[{\"h\":\"xxxxxxxx\",\"t\":1,\"a\":\"" + EncodingHelper.ToUrlSafeBase64(attributes) + "\",\"k\":\"" + EncodingHelper.ToUrlSafeBase64(encryptedFolderKey) + "\"}],\"i\":\"0\"}]";
                var response = ((CloudProviderMega)base.CloudProvider).DoMegaRequest(request);
                if (response.StartsWith("-"))
                {
                    return false;
                }
                var serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = Int32.MaxValue;
                var dictionary = ((object[])serializer.DeserializeObject(response))[0] as Dictionary<string, object>;
                // The created node is the first entry of the response's "f" list.
                dictionary = ((object[])dictionary["f"])[0] as Dictionary<string, object>;
                if ((int)dictionary["t"] == 1)
                {
                    // The child is built from a one-node lookup, so it starts without loaded
                    // children.
                    var folder = new MegaFolder((string)dictionary["h"], CloudProviderMega.GroupByKeys(new object[] { dictionary }), this);
                    SubDirectories.Add(folder);
                }
                return true;
            }
            catch 
            {
                return false;
            }
		}
		
		/// <summary>
		///     Borra el elemento.
		/// </summary>
		public override CloudResult Delete () {
			
			if (_Parent == null) {
				return false;
			}
			// The account setting defaults to "True". A value other than true or false makes
			// bool.Parse throw here, outside the try block.
			var forceDelete = bool.Parse (base.CloudProvider.LoggedAccount.GetPropertyString ("ForceDelete", "True"));
			var root = (_Parent as MegaFolder).GetRootFolder ();
			// With ForceDelete on, a folder outside the secondary root is moved there rather than
			// deleted. Only folders already under that root, or any folder when the setting is
			// off, are removed with a delete request.
			if (forceDelete && root != ((base.CloudProvider as CloudProviderMega).GetSecondaryRoot ())) {
				return Move ((base.CloudProvider as CloudProviderMega).GetSecondaryRoot ());
			} else {
				try {
					var request = "[{\"a\":\"d\",\"n\":\"" + Id + "\",\"i\":\"0\"}]";
					var response = ((CloudProviderMega)base.CloudProvider).DoMegaRequest(request);
					if (response.StartsWith("-") || response.StartsWith("[-")) {
						return false;
					} else {
						if (_Parent != null && _Parent.SubDirectories != null) {
							_Parent.SubDirectories.Remove(this);
						}
						return true;
					}
				} catch (System.Exception ex) {
					CloudResultError cloudResultError = new CloudResultError(ex.Message);
					return cloudResultError;
				}
			}
		}
		
		public override IUploader CreateUploader (Stream source, string name, long size, DateTime createdDate, DateTime updatedDate, string parentRelPath = "") {
			// An unloaded listing is refreshed before the uploader is created. The result of
			// Refresh is not checked.
			if (Files == null) {
				Refresh ();
			}
			return new MegaUploader(this, source, name, size, createdDate, updatedDate);
		}

		/// <summary>
		///     Abre el elemento en el navegador web (url especificada en Cloud).
		/// </summary>
		public override void OpenInWebBrowser () {
			try {
				// Failures to start the browser are ignored.
				Process.Start("https://mega.nz/#F!");
			}
			catch {
			}
		}
		
		public override string GetShareLink () {
			return "";
		}
	}
}
