/*
 * Represents one OneDrive for Business folder as a cloud folder object and keeps its metadata, its
 * parent link and its child lists in step with the server. Every constructor that has item data,
 * and every call that changes the folder on the server (Refresh, Rename, Move), feeds the returned
 * property dictionary through LoadProperties. That method fills in the name, id, parent id, times
 * and size. Refresh also pages through the child listing and sorts each entry into a subfolder or
 * a file through AddItem. Calls go through the provider's request helpers or through a WebClient
 * that carries the provider's token header. Most failures are caught and reported as a false or
 * empty result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace JEGNBMOFKCKLMKGCABFLICCGFJBIIHFIOMPC
{
	/// <summary>
	/// Folder node whose child lists start unset and are filled by Refresh. Copy and CreateUploader
	/// call Refresh first when those lists are still null.
	/// </summary>
	internal class OneDriveForBusinessFolder : CloudClient.Model.ICloudFolder
	{
		/// <summary>
		/// Fallback address for OpenInWebBrowser, used only while no property dictionary has been
		/// loaded.
		/// </summary>
		private string _link;

		/// <summary>
		/// Last property dictionary given to LoadProperties. OpenInWebBrowser reads from it in
		/// preference to _link.
		/// </summary>
		private Dictionary<string, object> _properties;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public OneDriveForBusinessFolder(string id, string link, CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness provider)
		{
			// Each constructor makes this same static call before setting any state.
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FDICBJOLBBHOABCFCMCGFEDHMFMKKNOMFPKI();
			// A folder built from an id and a link has no parent reference, so Rename, Move and
			// Delete return false on it until FullPath resolves a parent.
			_Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			_link = link;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public OneDriveForBusinessFolder(string id, CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness provider)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FDICBJOLBBHOABCFCMCGFEDHMFMKKNOMFPKI();
			_Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			// Id-only construction loads its metadata and children from the server at once, so it
			// costs network calls and can fail quietly through Refresh.
			Refresh();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public OneDriveForBusinessFolder(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder parent)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FDICBJOLBBHOABCFCMCGFEDHMFMKKNOMFPKI();
			_Parent = parent;
			// The parent is cast to this type to reuse its provider. A parent of any other
			// ICloudFolder type throws InvalidCastException here.
			base.CloudProvider = ((OneDriveForBusinessFolder)parent).CloudProvider;
			LoadProperties(properties);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public OneDriveForBusinessFolder(Dictionary<string, object> properties, CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness provider)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FDICBJOLBBHOABCFCMCGFEDHMFMKKNOMFPKI();
			_Parent = null;
			base.CloudProvider = provider;
			LoadProperties(properties);
		}

		public override string FullPath
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// The parent object is built lazily from Parent_Id through the id-only
				// constructor. That constructor refreshes from the server, so the first FullPath
				// read on a deep folder can trigger one Refresh per ancestor.
				if (_Parent == null && base.Parent_Id != null)
				{
					_Parent = new OneDriveForBusinessFolder(base.Parent_Id, (CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider);
				}
				if (_Parent == null)
				{
					// A folder with neither a parent object nor a parent id is treated as the top
					// of the path.
					return base.Name;
				}
				// Recurses up the chain. For example, B under A under a root R gives R's name,
				// then the separator, then A, the separator and B.
				return _Parent.FullPath + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(438) + base.Name;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void LoadProperties(Dictionary<string, object> properties)
		{
			// When this check returns true, nothing is loaded and every field keeps its earlier
			// value, including _properties.
			if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(16))
			{
				return;
			}
			_properties = properties;
			// Name and id are read with the indexer, so a dictionary missing either key throws
			// KeyNotFoundException to the caller.
			base.Name = (string)properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(760)];
			base.Id = (string)properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(784)];
			if (properties.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(792)))
			{
				object parentReference = properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(792)];
				// The parent reference must itself be a string-keyed dictionary, which is the
				// shape JavaScriptSerializer produces for a nested JSON object.
				Dictionary<string, object> parentProperties = (Dictionary<string, object>)parentReference;
				base.Parent_Id = (parentProperties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(784)] as string);
			}
			DateTime dateTime = default(DateTime);
			// RoundtripKind keeps the time zone kind the string carries. When the string does not
			// parse, TryParse sets the value to DateTime.MinValue, and that becomes the stored
			// time.
			DateTime.TryParse((string)properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(826)], null, DateTimeStyles.RoundtripKind, out dateTime);
			base.CreatedTime = dateTime;
			DateTime.TryParse((string)properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(860)], null, DateTimeStyles.RoundtripKind, out dateTime);
			base.UpdatedTime = dateTime;
			if (properties.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(904)))
			{
				// The size goes through ToString because the serializer may hand back an int, a
				// long or a decimal. Without the key, Size keeps its earlier value.
				base.Size = long.Parse(properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(904)].ToString());
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void AddItem(Dictionary<string, object> folderOrFile, List<CloudClient.Model.ICloudFolder> folders = null, List<CloudClient.Model.ICloudFile> files = null)
		{
			// When no lists are passed, as from CreateSubfolder, the item goes into this folder's
			// current lists. If there is no subdirectory list, the new one is not stored back on
			// the folder.
			if (folders == null)
			{
				folders = base.SubDirectories ?? new List<CloudClient.Model.ICloudFolder>();
			}
			if (files == null)
			{
				files = base.Files;
			}
			// The presence of this key alone decides the kind. An entry that has it becomes a
			// subfolder, and any other entry becomes a file.
			if (folderOrFile.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1372)))
			{
				OneDriveForBusinessFolder folder = new OneDriveForBusinessFolder(folderOrFile, (CloudClient.Model.ICloudFolder)this);
				folders.Add(folder);
			}
			else
			{
				DLKOJBFPBCPDFDIEHIJBBEPOFOHAMMHLJNCO file = new DLKOJBFPBCPDFDIEHIJBBEPOFOHAMMHLJNCO(folderOrFile, (CloudClient.Model.ICloudFolder)this);
				files.Add(file);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Refresh()
		{
			try
			{
				// The first request reloads this folder's own metadata. The second one fetches the
				// first page of its children.
				Dictionary<string, object> response = ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).CKCMFCKFKGFLDBDANEOJAJNBGNJHLCHFMJBB(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(438), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1388));
				LoadProperties(response);
				response = ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).CKCMFCKFKGFLDBDANEOJAJNBGNJHLCHFMJBB(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1422), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1444));
				List<CloudClient.Model.ICloudFolder> folders = new List<CloudClient.Model.ICloudFolder>();
				List<CloudClient.Model.ICloudFile> files = new List<CloudClient.Model.ICloudFile>();
				// A listing with no entries key counts as an empty folder. The empty lists are
				// assigned directly and the call succeeds.
				if (!response.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1180)))
				{
					base.SubDirectories = folders;
					base.Files = files;
					return true;
				}
				// The serializer represents JSON arrays as ArrayList, and each element is cast to
				// a dictionary below.
				System.Collections.ArrayList entries = (System.Collections.ArrayList)response[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1180)];
				bool hasMore = false;
				do
				{
					foreach (object entry in entries)
					{
						Dictionary<string, object> folderOrFile = (Dictionary<string, object>)entry;
						AddItem(folderOrFile, folders, files);
					}
					// Either continuation key means another page exists. When both are present,
					// the one checked first wins the choice of URL.
					hasMore = (response.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1482)) || response.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1532)));
					if (!hasMore)
					{
						// Inside a do-while, continue jumps to the loop test, and because hasMore
						// is false here the loop ends.
						continue;
					}
					string uri = (!response.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1482))) ? (response[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1532)] as string) : (response[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1482)] as string);
					using (WebClient webClient = new WebClient())
					{
						webClient.Encoding = System.Text.Encoding.UTF8;
						// Later pages are fetched directly instead of through the provider helper,
						// so the authorization header has to be added by hand with the provider's
						// current token.
						webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(30) + ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
						string input = webClient.DownloadString(uri);
						JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
						// Without this raise, the serializer rejects responses above its default
						// length, which a large page of children can exceed.
						javaScriptSerializer.MaxJsonLength = int.MaxValue;
						response = javaScriptSerializer.Deserialize<Dictionary<string, object>>(input);
						// A later page without the entries key throws here, and the catch below
						// turns that into a false result.
						entries = (System.Collections.ArrayList)response[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1180)];
					}
				}
				while (hasMore);
				// The child lists are replaced only after every page has loaded, so a failure
				// partway leaves the earlier lists in place. Metadata from the first request is
				// already updated by then.
				base.SetSubDirectories(folders);
				base.SetFiles(files);
			}
			catch
			{
				// Any failure in either request, in parsing or in casting is logged with the
				// folder name and reported as false instead of being thrown.
				CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Error, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1566) + base.Name);
				return false;
			}
			return true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Rename(string newName)
		{
			// Folders without a parent object, such as the root or those built without a parent,
			// are refused before any request is made.
			if (_Parent == null)
			{
				return false;
			}
			try
			{
				// The new name is wrapped in the same fragment on both sides before it is placed
				// into the request body.
				newName = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(916) + newName + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(916);
				string data = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(922) + newName + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(944);
				Dictionary<string, object> properties = ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).AJGGBGGHDMPNMNMEBJGMDGHGGBHDDBGMADPH(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id, data, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(950));
				// The server's reply becomes the new local state, so Name reflects what the server
				// actually stored.
				LoadProperties(properties);
				return true;
			}
			catch
			{
				return false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Move(CloudClient.Model.ICloudFolder destination)
		{
			if (_Parent == null)
			{
				return false;
			}
			// Moving into the current parent is refused without a request. The check compares
			// references, so a separate object for the same folder passes it.
			if (destination == base.Parent)
			{
				return false;
			}
			try
			{
				string data = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(964) + destination.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1026);
				Dictionary<string, object> properties = ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).AJGGBGGHDMPNMNMEBJGMDGHGGBHDDBGMADPH(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id, data, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(950));
				LoadProperties(properties);
				// Local trees are updated only after the server call succeeds. The folder leaves
				// the old parent's list, if that list is loaded, and joins the destination's list
				// only if that list is loaded too.
				if (_Parent != null && _Parent.SubDirectories != null)
				{
					_Parent.SubDirectories.Remove(this);
				}
				_Parent = destination;
				if (destination.SubDirectories != null)
				{
					destination.SubDirectories.Add(this);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool CreateSubfolder(string name)
		{
			// An existing subfolder of that name counts as success without a request. The check
			// sees only the children already loaded by Refresh.
			if (base.GetSubfolderByName(name) != null)
			{
				return true;
			}
			try
			{
				string data = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1636) + name + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1660);
				Dictionary<string, object> properties = ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).AJGGBGGHDMPNMNMEBJGMDGHGGBHDDBGMADPH(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1422), data, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(302));
				// The created folder's properties come back from the server and are added to the
				// loaded child lists, so no further Refresh is needed.
				AddItem(properties);
				return true;
			}
			catch
			{
				return false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Delete()
		{
			// Deleting a folder with no parent object is refused, which stops a request against a
			// root built by id.
			if (_Parent == null)
			{
				return false;
			}
			using (WebClient webClient = new WebClient())
			{
				try
				{
					webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(30) + ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
					// Sends an empty body using the request method named by the lookup, aimed at
					// this item's address under the provider's base address.
					webClient.UploadString(((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).HKKOJJMLKBJGMDEAGMEGGFCHLJCOKGGENPBJ + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(574), "");
					if (_Parent != null && _Parent.SubDirectories != null)
					{
						// The folder is removed from the parent's list only after the request
						// returns without an exception.
						_Parent.SubDirectories.Remove(this);
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal bool HasSubfolder(string name)
		{
			CloudClient.Model.ICloudFolder subfolderByName = base.GetSubfolderByName(name);
			return subfolderByName != null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal bool HasFile(string name)
		{
			CloudClient.Model.ICloudFile fileByName = base.GetFileByName(name);
			return fileByName != null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Copy(CloudClient.Model.ICloudFolder destination)
		{
			try
			{
				// Makes sure the child lists are loaded first. The result of Refresh is not
				// checked, so the copy request is sent even when loading fails.
				if (base.Files == null || base.SubDirectories == null)
				{
					Refresh();
				}
				string data = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(964) + destination.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1026);
				using (WebClient webClient = new WebClient())
				{
					webClient.Encoding = System.Text.Encoding.UTF8;
					webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(30) + ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
					webClient.Headers.Add(HttpRequestHeader.ContentType, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1036));
					// The copy request targets this folder and names the destination in its JSON
					// body. The response body is not read.
					webClient.UploadString(((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).HKKOJJMLKBJGMDEAGMEGGFCHLJCOKGGENPBJ + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1102), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(302), data);
				}
				// Reloading the destination lets its child lists show the copy, provided the
				// server has created it by then.
				destination.Refresh();
				return true;
			}
			catch
			{
				return false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override CloudClient.Model.IUploader CreateUploader(Stream stream, string fileName, long size, DateTime createdTime, DateTime modifiedTime, string uploadOption)
		{
			bool useSession;
			// When this check returns true, size is ignored and the choice depends only on the
			// characters in the file name.
			if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(20))
			{
				useSession = !fileName.Any(IsOtherLetter);
			}
			else
			{
				if (base.Files == null)
				{
					// Loads the file list before choosing an uploader when it has not been loaded
					// yet. Its result is not checked.
					Refresh();
				}
				useSession = false;
				// Sizes above 99 MiB (103809024 bytes) always use the session uploader. For
				// example, a 120 MiB file takes a session whatever its name.
				if (size > 103809024L)
				{
					useSession = true;
				}
				else if (size > 11534336L)
				{
					useSession = !fileName.Any(IsOtherLetter);
				}
			}
			if (!useSession)
			{
				CFIAIHOEPBDOCFNKNINBMHEPDABHDDIDEILG simpleUploader = new CFIAIHOEPBDOCFNKNINBMHEPDABHDDIDEILG(this, stream, fileName, size, createdTime, modifiedTime);
				return simpleUploader;
			}
			// Only the session uploader receives uploadOption, so the option has no effect on
			// simple uploads.
			DNIHLNPBBLAEGOEIJNNGHBJFPBAOOCEGJFAP sessionUploader = new DNIHLNPBBLAEGOEIJNNGHBJFPBAOOCEGJFAP(this, stream, fileName, size, createdTime, modifiedTime, uploadOption);
			return sessionUploader;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void OpenInWebBrowser()
		{
			// Prefers the address from loaded properties. A folder built from an id and a link
			// uses _link until LoadProperties runs, and a loaded dictionary without that key gives
			// null.
			string fileName = (_properties != null) ? (_properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1248)] as string) : _link;
			try
			{
				// Hands the address to the shell, and any failure to launch is ignored.
				System.Diagnostics.Process.Start(fileName);
			}
			catch
			{
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string GetShareLink()
		{
			try
			{
				// Sends a fixed request body to this item's share endpoint.
				string data = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1284);
				Dictionary<string, object> response = ((CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness)base.CloudProvider).AJGGBGGHDMPNMNMEBJGMDGHGGBHDDBGMADPH(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + base.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1320), data, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(302));
				// The link sits one level down inside the response, so a response missing either
				// level throws and the method returns an empty string.
				response = (response[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1360)] as Dictionary<string, object>);
				return response[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1248)] as string;
			}
			catch
			{
				return "";
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool IsOtherLetter(char c)
		{
			// OtherLetter covers letters with no case, such as CJK ideographs and Arabic or Hebrew
			// letters. Latin letters, digits and punctuation do not match.
			return char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter;
		}
	}
}
