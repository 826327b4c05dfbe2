/*
 * Represents one remote file whose state lives in a property dictionary parsed from a provider
 * response. Both constructors pass that dictionary to LoadProperties, which fills the base Name,
 * Id, Parent_Id, times and Size. Rename and Move reload it from the server reply, so the object
 * follows the remote item. Calls go through the provider's SendRequest or GetRequest, or through a
 * WebClient or HttpWebRequest carrying the provider's access token. Delete and Move keep the
 * parent folders' cached Files lists in step. Rename, Delete, Move and Copy need a known parent
 * and report failure as false rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using CloudClient.Model;
using CloudClientOneDriveForBusiness;

namespace CloudClientOneDriveForBusiness.Items
{
	internal class OneDriveForBusinessFile : ICloudFile
	{
		/// <summary>
		/// Holds the very dictionary instance the caller passed in, not a copy, so keys added later
		/// by GetThumbnail also appear in the caller's dictionary.
		/// </summary>
		private Dictionary<string, object> _properties;

		/// <summary>
		/// Caches downloaded thumbnail bytes. Only a successful download is stored, so a null
		/// result is retried on the next call.
		/// </summary>
		private byte[] _thumbnail;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public OneDriveForBusinessFile(Dictionary<string, object> properties, ICloudFolder parent)
		{
            // The parent is assigned before LoadProperties runs, and the provider is taken from
            // the parent, so both are set before any property parsing.
            ModuleInitializer.Instance.EnsureInitialized();
            _Parent = parent;
			base.CloudProvider = parent.CloudProvider;

            LoadProperties(properties);
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public OneDriveForBusinessFile(Dictionary<string, object> properties, CloudProviderOneDriveForBusiness provider)
		{
			ModuleInitializer.Instance.EnsureInitialized();

			// A file built this way has no parent until FullPath creates one from Parent_Id. Until
			// then, Rename, Delete, Move and Copy all return false.
			_Parent = null;
			base.CloudProvider = provider;
            LoadProperties(properties);
        }

		public override string FullPath
		{
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
			{
                // The parent folder is created lazily, only when Parent_Id was present in the
                // properties. After this, the operations that require a parent also work.
                if (_Parent == null && base.Parent_Id != null)
				{
                    _Parent = new OneDriveForBusinessFolder(base.Parent_Id, (CloudProviderOneDriveForBusiness)base.CloudProvider);
				}

                if (_Parent != null)
				{
                    // The path is built recursively through each parent's FullPath, with resource
                    // string 438 between the parent path and this name.
                    return _Parent.FullPath + ResourceStrings.Instance.Get(438) + base.Name;
				}
				else
				{
                    // With no parent and no Parent_Id, the path is just the bare name.
                    return base.Name;
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override Dictionary<string, object> GetDetails()
		{
			// Only keys present in _properties are copied, so the result may be empty. Three keys
			// keep their names, two are renamed, and one value is lifted out of a nested
			// dictionary.
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			if (_properties.ContainsKey(ResourceStrings.Instance.Get(620)))
			{
                dictionary.Add(ResourceStrings.Instance.Get(646), _properties[ResourceStrings.Instance.Get(620)]);
			}
			if (_properties.ContainsKey(ResourceStrings.Instance.Get(672)))
			{
                dictionary.Add(ResourceStrings.Instance.Get(684), _properties[ResourceStrings.Instance.Get(672)]);
			}
			if (_properties.ContainsKey(ResourceStrings.Instance.Get(700)))
			{
                dictionary.Add(ResourceStrings.Instance.Get(700), _properties[ResourceStrings.Instance.Get(700)]);
			}
			if (_properties.ContainsKey(ResourceStrings.Instance.Get(714)))
			{
                dictionary.Add(ResourceStrings.Instance.Get(714), _properties[ResourceStrings.Instance.Get(714)]);
			}
			if (_properties.ContainsKey(ResourceStrings.Instance.Get(728)))
			{
                dictionary.Add(ResourceStrings.Instance.Get(728), _properties[ResourceStrings.Instance.Get(728)]);
			}
			if (_properties.ContainsKey(ResourceStrings.Instance.Get(748)))
			{
				// The nested value is read with as, giving a string or null.
				Dictionary<string, object> dictionary2 = _properties[ResourceStrings.Instance.Get(748)] as Dictionary<string, object>;

				if (dictionary2.ContainsKey(ResourceStrings.Instance.Get(760)))
				{
                    dictionary.Add(ResourceStrings.Instance.Get(772), dictionary2[ResourceStrings.Instance.Get(760)] as string);
				}
			}
			return dictionary;
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadProperties(Dictionary<string, object> properties)
		{
			_properties = properties;
			// These indexer reads throw KeyNotFoundException if the name or id key is missing. A
			// failed cast throws InvalidCastException.
			base.Name = (string)properties[ResourceStrings.Instance.Get(760)];
            base.Id = (string)properties[ResourceStrings.Instance.Get(784)];

            // Parent_Id is updated only when the parent key is present. On a reload without it,
            // the previous Parent_Id stays.
            if (properties.ContainsKey(ResourceStrings.Instance.Get(792)))
			{
				Dictionary<string, object> dictionary = (Dictionary<string, object>)properties[ResourceStrings.Instance.Get(792)];
				base.Parent_Id = dictionary[ResourceStrings.Instance.Get(784)] as string;
			}

            DateTime dateTime;
            // If parsing fails, TryParse leaves dateTime as default(DateTime), so an unparsable
            // timestamp becomes DateTime.MinValue rather than an error. RoundtripKind keeps the
            // Kind encoded in the string.
            DateTime.TryParse((string)properties[ResourceStrings.Instance.Get(826)], null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime);
			base.CreatedTime = dateTime;
			DateTime.TryParse((string)properties[ResourceStrings.Instance.Get(860)], null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime);
			base.UpdatedTime = dateTime;
			// Going through ToString lets the size arrive either as a boxed number or as a string.
			// A non-numeric value throws FormatException.
			base.Size = long.Parse(properties[ResourceStrings.Instance.Get(904)].ToString());
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Rename(string newName)
		{
			if (_Parent == null)
			{
				return false;
			}

			new WebClient();

			try
			{
				// The new name is wrapped in resource string 916 on both sides, then embedded into
				// the request body.
				newName = ResourceStrings.Instance.Get(916) + newName + ResourceStrings.Instance.Get(916);
				string b = ResourceStrings.Instance.Get(922) + newName + ResourceStrings.Instance.Get(944);
				Dictionary<string, object> properties = ((CloudProviderOneDriveForBusiness)base.CloudProvider).SendRequest(ResourceStrings.Instance.Get(216) + base.Id, b, ResourceStrings.Instance.Get(950));

				// The server reply replaces _properties entirely, so Name, Id and times reflect
				// what the server actually stored.
				LoadProperties(properties);

                return true;
			}
			catch
			{

			}

            // Reached when the request or the reload throws. The local state is then left
            // unchanged unless LoadProperties had already begun.
            return false;
		}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Touch(DateTime created, DateTime modified)
		{
			// Timestamps are never changed for this item type. The call always reports false.
			return false;
		}


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Delete()
		{
			if (_Parent == null)
			{
				return false;
			}

			try
			{
				((CloudProviderOneDriveForBusiness)base.CloudProvider).SendRequest(ResourceStrings.Instance.Get(216) + base.Id, "", ResourceStrings.Instance.Get(574));

				// The cached list is updated only after the request succeeds. A null Files means
				// the parent's contents were never loaded, so there is nothing to update.
				if (_Parent != null && _Parent.Files != null)
				{
					_Parent.Files.Remove(this);
				}

                return true;
			}
			catch
			{

			}

            return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Move(ICloudFolder folder)
		{
			if (_Parent == null)
			{
				return false;
			}
			// This compares references through the interface, so a different object for the same
			// remote folder is not caught here.
			if (folder == Parent)
			{
				return false;
			}

			new WebClient();

			try
			{
				string c = ResourceStrings.Instance.Get(964) + folder.Id + ResourceStrings.Instance.Get(1026);
				Dictionary<string, object> properties = ((CloudProviderOneDriveForBusiness)base.CloudProvider).SendRequest(ResourceStrings.Instance.Get(216) + base.Id, c, ResourceStrings.Instance.Get(950));

				// The reply is reloaded before the lists change. If the request throws, both
				// folders' lists and _Parent stay as they were.
				LoadProperties(properties);

				if (_Parent != null && _Parent.Files != null)
				{
					_Parent.Files.Remove(this);
				}

				// _Parent must move to the new folder so that FullPath and later operations use
				// the new location.
				_Parent = folder;

				if (folder.Files != null)
				{
					folder.Files.Add(this);
				}

                return true;
			}
			catch
			{

			}

            return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Copy(ICloudFolder folder)
		{
			if (_Parent == null)
			{
				return false;
			}
			if (folder == Parent)
			{
				return false;
			}

			try
			{
                string c = ResourceStrings.Instance.Get(964) + folder.Id + ResourceStrings.Instance.Get(1026);

	            // Here the request is sent directly rather than through SendRequest. The response
	            // body is discarded, because the copy is not added locally.
	            using (var webClient = new WebClient())
	            {
	                webClient.Encoding = System.Text.Encoding.UTF8;
	                webClient.Headers.Add(ResourceStrings.Instance.Get(0), ResourceStrings.Instance.Get(30) + ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetAccessToken());

                    webClient.Headers.Add(HttpRequestHeader.ContentType, ResourceStrings.Instance.Get(1036));
                    webClient.UploadString(((CloudProviderOneDriveForBusiness)base.CloudProvider).ApiBaseUrl + ResourceStrings.Instance.Get(216) + base.Id + ResourceStrings.Instance.Get(1102), ResourceStrings.Instance.Get(302), c);
	            }

				// Since no item for the copy is built here, the target folder reloads its contents
				// to pick it up.
				folder.Refresh();

				return true;
            }
            catch
			{

			}

            return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override IDownloader CreateDownloader(ref string exception)
		{
			// The exception argument is never written; a downloader is always returned.
			OneDriveForBusinessDownloader downloader = new OneDriveForBusinessDownloader(this);
			return downloader;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private Dictionary<string, object> RequestThumbnails()
		{
			return ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetRequest(ResourceStrings.Instance.Get(216) + base.Id + ResourceStrings.Instance.Get(1130), "");
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override byte[] GetThumbnail()
		{
			if (_thumbnail != null)
			{
				return _thumbnail;
			}

			// The thumbnail list is fetched once and stored in _properties under key 1156. Later
			// calls skip the request even when the download itself failed.
			if (!_properties.ContainsKey(ResourceStrings.Instance.Get(1156)))
			{
				Dictionary<string, object> dictionary = RequestThumbnails();
                _properties.Add(ResourceStrings.Instance.Get(1156), dictionary[ResourceStrings.Instance.Get(1180)]);
			}

            if (_properties.ContainsKey(ResourceStrings.Instance.Get(1156)))
			{
				try
				{
					// Only the first thumbnail set is used. Three size keys are checked in order,
					// 1194, then 1220, then 1234, and the URL under 1210 is taken from the first
					// one present. For example, a set holding only key 1220 uses that entry's 1210
					// value.
					ArrayList arrayList = (ArrayList)_properties[ResourceStrings.Instance.Get(1156)];
					string text = "";

                    if (arrayList.Count > 0)
                    {
                        Dictionary<string, object> dictionary2 = (Dictionary<string, object>)arrayList[0];
                        if (dictionary2.ContainsKey(ResourceStrings.Instance.Get(1194)))
                        {
                            Dictionary<string, object> dictionary3 = dictionary2[ResourceStrings.Instance.Get(1194)] as Dictionary<string, object>;

                            text = (string)dictionary3[ResourceStrings.Instance.Get(1210)];
                        }
                        else if (dictionary2.ContainsKey(ResourceStrings.Instance.Get(1220)))
                        {
                            Dictionary<string, object> dictionary4 = dictionary2[ResourceStrings.Instance.Get(1220)] as Dictionary<string, object>;

                            text = (string)dictionary4[ResourceStrings.Instance.Get(1210)];
                        }
                        else if (dictionary2.ContainsKey(ResourceStrings.Instance.Get(1234)))
                        {
                            Dictionary<string, object> dictionary5 = dictionary2[ResourceStrings.Instance.Get(1234)] as Dictionary<string, object>;

                            text = (string)dictionary5[ResourceStrings.Instance.Get(1210)];
                        }

                        // An empty URL means no known size key was found, so null is returned
                        // without a download.
                        if (text.Length > 0)
						{
							WebClient webClient = new WebClient();
							
							webClient.Headers.Add(ResourceStrings.Instance.Get(0), ResourceStrings.Instance.Get(30) + ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetAccessToken());
							
							// The bytes are cached only here, so failed or empty lookups return
							// null and are tried again next time.
							_thumbnail = webClient.DownloadData(text);
							return _thumbnail;
						}

						return null;
                    }

                    return null;
				}
				catch
				{
				}
			}

			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void OpenInWebBrowser()
		{
			// The same key 1248 also holds the link returned by GetShareLink. Failures to start
			// the process are swallowed.
			string text = _properties[ResourceStrings.Instance.Get(1248)] as string;
			try
			{
				System.Diagnostics.Process.Start(text);
			}
			catch
			{
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string GetDownloadUrl()
		{
			var httpWebRequest = (HttpWebRequest)WebRequest.Create(((CloudProviderOneDriveForBusiness)base.CloudProvider).ApiBaseUrl + ResourceStrings.Instance.Get(216) + base.Id + ResourceStrings.Instance.Get(590));

			httpWebRequest.Headers.Add(ResourceStrings.Instance.Get(0), ResourceStrings.Instance.Get(30) + ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetAccessToken());
			// Redirects are not followed, so the response keeps its own header 1264, which is
			// returned. If that header is absent, the result is null. Exceptions from GetResponse
			// are not caught here.
			httpWebRequest.AllowAutoRedirect = false;
			var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			var result = httpWebResponse.Headers[ResourceStrings.Instance.Get(1264)];

			httpWebResponse.Close();

			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string GetShareLink()
		{
			try
			{
				string body = ResourceStrings.Instance.Get(1284);
				
				Dictionary<string, object> dictionary0 = ((CloudProviderOneDriveForBusiness)base.CloudProvider).SendRequest(ResourceStrings.Instance.Get(216) + base.Id + ResourceStrings.Instance.Get(1320), body, ResourceStrings.Instance.Get(302));

				// The link sits one level down, inside the dictionary under key 1360.
				dictionary0 = dictionary0[ResourceStrings.Instance.Get(1360)] as Dictionary<string, object>;
				
				return dictionary0[ResourceStrings.Instance.Get(1248)] as string;
			}
			catch
			{
				// Any failure, including a missing key or a failed cast, yields an empty string
				// rather than null.
				return "";
			}
		}
	}
}
