/*
 * Wraps one file record from the Drive web service, held as a JSON property dictionary, behind the
 * ICloudFile model. Both constructors pass the dictionary to ParseProperties, which fills name,
 * id, content URL, export extension, parent id, timestamps and size. Rename, Touch and Move send
 * JSON bodies through WebClient and re-run ParseProperties on the response, so local fields follow
 * the server's reply. These calls, together with Delete and Copy, need a known _Parent because
 * they get the access token through the parent's provider, and they keep the parent's and target's
 * Files collections in step. Failures are caught and reported as false, null or an empty string.
 */
using System;
using System.Text;
using System.Net;
using System.Collections;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Diagnostics;
using CloudClient.Model;
namespace CloudGoogleDrive
{
	class GoogleDriveFile : CloudClient.Model.ICloudFile {
		/// <summary>
		/// URL that downloads read from; taken from a direct property or, for items without one,
		/// from the exportLinks dictionary.
		/// </summary>
		private string _contentUrl;
		/// <summary>
		/// Suffix that CreateDownloader appends to the caller's file name; stays empty when a
		/// direct content URL exists or no known export key matched.
		/// </summary>
		private string _exportExtension;

		/// <summary>
		/// Raw property dictionary, kept so GetThumbnail, OpenInWebBrowser and GetShareLink can
		/// read keys that are not parsed into fields.
		/// </summary>
		private System.Collections.Generic.Dictionary<string,object> _properties;
		/// <summary>
		/// Cached thumbnail bytes; stays null until a download succeeds.
		/// </summary>
		private byte[] _thumbnail;

		internal string GetContentUrl()
		{
			return this._contentUrl ;
		}public  GoogleDriveFile (System.Collections.Generic.Dictionary<string,object> properties ,CloudClient.Model.ICloudFolder parent ){
			// The provider is read from the parent, so a null parent throws here.
			RuntimeSupport.Loader.Initialize();  _Parent =parent ;  base.CloudProvider =((CloudClient.Model.ICloudItem )parent ).CloudProvider ; ParseProperties (properties );
		}public  GoogleDriveFile (System.Collections.Generic.Dictionary<string,object> properties ,CloudClientGoogleDrive.CloudProviderGoogleDrive provider ){
			// _Parent starts null; FullPath may resolve it later, and until then Rename, Touch,
			// Delete, Move and Copy return false at once.
			RuntimeSupport.Loader.Initialize();  _Parent =null;  base.CloudProvider =(CloudClient.Model.ICloudProvider )provider ; ParseProperties (properties );
		}

		public override string FullPath {get{
			if (StringProtection.Strings.Skip(0)){ }
			else{
				// Builds a parent folder object from Parent_Id on first use and caches it in
				// _Parent for the mutating operations.
				if(_Parent ==null &&base.Parent_Id !=null){ _Parent =new GoogleDriveFolder (base.Parent_Id ,(CloudClientGoogleDrive.CloudProviderGoogleDrive )base.CloudProvider );}
				// Joins the parent's own FullPath, the separator string and this file's name, so
				// the path grows one segment per ancestor.
				if(_Parent !=null){return (((CloudClient.Model.IFileSystemItem )_Parent ).FullPath +StringProtection.Strings.Get(58)+base.Name );}
				else if(base.Parent_Id !=null &&base.Parent_Id .Length !=0){return base.Name ;}
			}
			// With no parent id, asks the provider to search for the folder containing this id,
			// and caches both the id and the folder on success.
			CloudClient.Model.ICloudFolder parent =((CloudClientGoogleDrive.CloudProviderGoogleDrive )base.CloudProvider ).FindParentFolder (base.Id );
			if(parent !=null){base.Parent_Id =((CloudClient.Model.ICloudItem )parent ).Id ;
				_Parent =parent ;
				// Only the parent's Name is used here, not its FullPath, so this branch yields at
				// most two segments.
				return (((CloudClient.Model.IFileSystemItem )parent ).Name +StringProtection.Strings.Get(58)+base.Name );
			}
			// No parent found: the path is just the file name.
			return base.Name ;
		}}private void ParseProperties (System.Collections.Generic.Dictionary<string,object> properties ){
			if(StringProtection.Strings.Skip(4)){ }else{
				// ParseProperties can run again after a server reply, so the dictionary and
				// extension are replaced each time; _contentUrl is not cleared, so an earlier
				// value survives when neither URL key is present.
				_properties =properties ;
				_exportExtension ="";
				// Name and Id are read by direct indexing, so a reply lacking either key throws
				// KeyNotFoundException.
				base.Name =(string )properties [StringProtection.Strings.Get(64)];
				base.Id =(string )properties [StringProtection.Strings.Get(78)];

				// A direct content URL takes priority; exportLinks are only consulted when it is
				// absent.
				if( properties .ContainsKey (StringProtection.Strings.Get(86))){_contentUrl =(string )properties [StringProtection.Strings.Get(86)];}
				else if( properties .ContainsKey (StringProtection.Strings.Get(112))){
					System.Collections.Generic.Dictionary<System.String,System.Object> exportLinks =(System.Collections.Generic.Dictionary<System.String,System.Object>)properties [StringProtection.Strings.Get(112)];
					// Export keys are checked in a fixed order and the first match sets both URL
					// and extension; the keys checked at 446 and 558 share one extension.
					if( exportLinks .ContainsKey (StringProtection.Strings.Get(138))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(138)];
						_exportExtension =StringProtection.Strings.Get(284);
					}
					else if( exportLinks .ContainsKey (StringProtection.Strings.Get(298))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(298)];
						_exportExtension =StringProtection.Strings.Get(432);
					}
					else if( exportLinks .ContainsKey (StringProtection.Strings.Get(446))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(446)];
						_exportExtension =StringProtection.Strings.Get(546);
					}
					else if( exportLinks .ContainsKey (StringProtection.Strings.Get(558))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(558)];
						_exportExtension =StringProtection.Strings.Get(546);
					}
					else if( exportLinks .ContainsKey (StringProtection.Strings.Get(640))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(640)];
						_exportExtension =StringProtection.Strings.Get(674);
					}
					else if( exportLinks .ContainsKey (StringProtection.Strings.Get(686))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(686)];
						_exportExtension =StringProtection.Strings.Get(720);
					}
					else if( exportLinks .ContainsKey (StringProtection.Strings.Get(732))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(732)];
						_exportExtension =StringProtection.Strings.Get(754);
					}
					else if( exportLinks .ContainsKey (StringProtection.Strings.Get(766))){
						_contentUrl=(string )exportLinks [StringProtection.Strings.Get(766)];
						_exportExtension =StringProtection.Strings.Get(790);
					}
					// When no known export key matched, the first entry in enumeration order is
					// used and the extension stays empty.
					if(_contentUrl ==null ||_contentUrl .Length ==0){
						foreach(System.Collections.Generic.KeyValuePair<string,object> link in exportLinks){
							_contentUrl=(string )link .Value;
							break;
						}
					}
				}
				{
					{ System.Collections.ArrayList parents ;
						System.Collections.Generic.Dictionary<string,object> firstParent;
						if( properties .ContainsKey (StringProtection.Strings.Get(802))){ parents =(System.Collections.ArrayList )properties [StringProtection.Strings.Get(802)];
							// Only the first parent's id is kept; an empty parents array leaves
							// Parent_Id unchanged.
							if(parents .Count >0){ firstParent =(Dictionary<string,object>)parents [0];base.Parent_Id =(string )firstParent [StringProtection.Strings.Get(78)];}}
						{ System.DateTime parsedTime ;
							// RoundtripKind keeps the UTC or offset kind of the text; when parsing
							// fails, parsedTime is DateTime.MinValue, which is then stored.
							DateTime.TryParse ((string )properties [StringProtection.Strings.Get(820)],null ,System.Globalization.DateTimeStyles.RoundtripKind ,out parsedTime );
							base.CreatedTime =parsedTime ;
							DateTime.TryParse ((string )properties [StringProtection.Strings.Get(846)],null ,System.Globalization.DateTimeStyles.RoundtripKind ,out parsedTime );
							base.UpdatedTime =parsedTime ;
							// ToString then long.Parse accepts the size whether the serializer
							// produced a number or a string; non-numeric text throws.
							if( properties .ContainsKey (StringProtection.Strings.Get(874))){base.Size =long .Parse (properties [StringProtection.Strings.Get(874)].ToString ());}

						}
					}
				}
			}
		}public override bool Rename (string newName ){
			// Without a parent there is no provider to get a token from, so the rename is refused.
			if(_Parent ==null){ return false ;}
			WebClient client =new WebClient();
			try
			{

				// JavaScriptStringEncode escapes quotes and backslashes in the new name so it
				// cannot break the JSON body.
				string body =StringProtection.Strings.Get(894)+System.Web.HttpUtility.JavaScriptStringEncode(newName) +StringProtection.Strings.Get(920);
				client .Encoding =Encoding .UTF8 ;
				client .Headers .Add (HttpRequestHeader .ContentType ,StringProtection.Strings.Get(928));
				// The cast to CloudProviderGoogleDrive uses as, so another provider type gives
				// null and the resulting exception is caught as false.
				string response =client .UploadString (StringProtection.Strings.Get(994)+base.Id +StringProtection.Strings.Get(1082)+((((CloudClient.Model.ICloudItem )_Parent ).CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken()+StringProtection.Strings.Get(1114),body );
				JavaScriptSerializer serializer =new JavaScriptSerializer {MaxJsonLength =int .MaxValue }	;
				System.Collections.Generic.Dictionary<string,object> updated =serializer .Deserialize <System.Collections.Generic.Dictionary<string,object>>(response );
				// The server's reply is parsed back in, so Name reflects what the server stored
				// rather than the requested text.
				ParseProperties (updated );				return true ;
			}
			catch{
				return false ;
			}
		}
		public override bool Touch (DateTime created ,DateTime modified ){
			if(_Parent ==null){ return false ;}
			WebClient client =new WebClient();
			try
			{

				// Both dates are formatted with the same format string and placed into the body
				// between fixed fragments.
				string body =StringProtection.Strings.Get(1124)+modified .ToString (StringProtection.Strings.Get(1164))+StringProtection.Strings.Get(1170)+created .ToString (StringProtection.Strings.Get(1164))+StringProtection.Strings.Get(920);
				client .Encoding =Encoding .UTF8 ;
				client .Headers .Add (HttpRequestHeader .ContentType ,StringProtection.Strings.Get(928));
				string response=client .UploadString (StringProtection.Strings.Get(994)+base.Id +StringProtection.Strings.Get(1212)+((((CloudClient.Model.ICloudItem )_Parent ).CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken()+StringProtection.Strings.Get(1114),body );
				JavaScriptSerializer serializer =new JavaScriptSerializer {MaxJsonLength =int .MaxValue }	;
				System.Collections.Generic.Dictionary<string,object> updated =serializer .Deserialize <System.Collections.Generic.Dictionary<string,object>>(response );
				ParseProperties (updated );				return true ;
			}
			catch{
				return false ;
			}
		}
		public override bool Delete (){
			if(_Parent ==null){ return false ;}
			WebClient client =new WebClient();
			try
			{
				// The method string at 1286 is sent with an empty body; the file is removed from
				// the parent's Files only after the request returns without an exception.
				client .UploadString(StringProtection.Strings.Get(994)+base.Id +StringProtection.Strings.Get(1082)+((((CloudClient.Model.ICloudItem )_Parent ).CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken()	,StringProtection.Strings.Get(1286),"");				if(_Parent !=null &&_Parent .Files !=null){ _Parent .Files .Remove (this );}				return true ;
			}
			catch{
				return false ;
			}
		}
		public override bool Move (CloudClient.Model.ICloudFolder target ){
			if(_Parent ==null){ return false ;}
			// Reference comparison: moving into the current parent is refused without a request.
			if(target ==base.Parent){ return false ;}
			WebClient client =new WebClient();
			try
			{
				string body =StringProtection.Strings.Get(1302)+((CloudClient.Model.ICloudItem )target ).Id +StringProtection.Strings.Get(1346);
				client .Encoding =Encoding .UTF8 ;
				client .Headers .Add (HttpRequestHeader .ContentType ,StringProtection.Strings.Get(928));
				string response=client .UploadString (StringProtection.Strings.Get(994)+base.Id +StringProtection.Strings.Get(1082)+((((CloudClient.Model.ICloudItem )_Parent ).CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken()+StringProtection.Strings.Get(1114),body );
				JavaScriptSerializer serializer=new JavaScriptSerializer {MaxJsonLength =int .MaxValue }	;
				System.Collections.Generic.Dictionary<string,object> updated =serializer .Deserialize <System.Collections.Generic.Dictionary<string,object>>(response );

				// ParseProperties runs before _Parent changes, then the file leaves the old
				// parent's list and joins the target's, keeping both cached listings consistent.
				ParseProperties (updated );				if(_Parent !=null &&_Parent .Files !=null){ _Parent .Files .Remove (this );}				_Parent =target ;
				if(target .Files !=null){ target .Files .Add (this );}				return true ;
			}
			catch{
				return false ;
			}
		}
		public override bool Copy (CloudClient.Model.ICloudFolder target ){
			if(_Parent ==null){ return false ;}
			if(target ==base.Parent){ return false ;}
			WebClient client =new WebClient();
			try
			{
				string body =StringProtection.Strings.Get(1302)+((CloudClient.Model.ICloudItem )target ).Id +StringProtection.Strings.Get(1346);
				client .Encoding =Encoding .UTF8 ;
				client .Headers .Add (HttpRequestHeader .ContentType ,StringProtection.Strings.Get(928));
				// Uses a different endpoint suffix and query than Move; the source file's own
				// fields are not touched.
				string response=client .UploadString (StringProtection.Strings.Get(994)+base.Id +StringProtection.Strings.Get(1360)+((((CloudClient.Model.ICloudItem )_Parent ).CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken()+StringProtection.Strings.Get(1402),body );
				JavaScriptSerializer serializer=new JavaScriptSerializer {MaxJsonLength =int .MaxValue }	;
				System.Collections.Generic.Dictionary<string,object> copied =serializer .Deserialize <System.Collections.Generic.Dictionary<string,object>>(response );

				// The copy is a new object built from the reply and parented to target, so its id
				// comes from the server.
				GoogleDriveFile copy =new GoogleDriveFile (copied ,target);
				if(target .Files !=null){ target .Files .Add (copy );}				return true ;
			}
			catch{
				return false ;
			}
		}
		public override IDownloader CreateDownloader (ref string fileName ){
			// fileName is passed by ref, so the caller sees the export extension appended.
			if(_exportExtension !=null &&_exportExtension .Length >0){ fileName +=_exportExtension ;}			GoogleDriveDownloader downloader =new GoogleDriveDownloader (this );
			return downloader ;
		}
		public override byte [] GetThumbnail (){
			// Only successful downloads are cached; a failed one returns null and is retried on
			// the next call.
			if(_thumbnail !=null){ return _thumbnail ;}
			if(_properties .ContainsKey (StringProtection.Strings.Get(1414))){
				try
				{
					string thumbnailUrl =_properties [StringProtection.Strings.Get(1414)] as string;
					WebClient client=new WebClient();
					// If the property is not a string, thumbnailUrl is null and DownloadData
					// throws, which the empty catch turns into null.
					_thumbnail =client .DownloadData (thumbnailUrl );
					return _thumbnail;
				}
				catch{
				}
			}			return null ;
		}
		public override void OpenInWebBrowser (){
			// This lookup sits outside the try, so a missing key propagates to the caller; only
			// Process.Start failures are swallowed.
			string link =_properties [StringProtection.Strings.Get(1444)] as string;
			try
			{
				Process .Start (link );
			}
			catch{
			}
		}
		public override string GetDownloadUrl (){
			// Uses base.CloudProvider rather than the parent's, so it works for files built with
			// the provider constructor; a null content URL concatenates as empty.
			return this .GetContentUrl()+StringProtection.Strings.Get(1474)+((base.CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken();
		}
		public override string GetShareLink (){
			WebClient client =new WebClient();
			try
			{
				client .Encoding =Encoding .UTF8 ;
				client .Headers .Add (HttpRequestHeader .ContentType ,StringProtection.Strings.Get(928));
				
				// Lists the file's permissions first; a null _Parent throws here and the method
				// returns an empty string.
				String response =client .DownloadString (StringProtection.Strings.Get(994)+base.Id +StringProtection.Strings.Get(1506)+((((CloudClient.Model.ICloudItem )_Parent ).CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken());
				JavaScriptSerializer serializer=new JavaScriptSerializer {MaxJsonLength =int .MaxValue }	;
				System.Collections.Generic.Dictionary<string,object> permissionList =serializer .Deserialize <System.Collections.Generic.Dictionary<string,object>>(response );
				System.Collections.ArrayList permissions=(System.Collections.ArrayList )permissionList [StringProtection.Strings.Get(1562)];

				foreach(object item in permissions){ System.Collections.Generic.Dictionary<string,object> permission =(System.Collections.Generic.Dictionary<string,object>)item; 
					// A permission matching both key and value pairs means sharing already exists,
					// so the stored link is returned without creating anything.
					if(permission .ContainsKey (StringProtection.Strings.Get(1576)) &&(string )permission [StringProtection.Strings.Get(1576)]==StringProtection.Strings.Get(1588)
					&&permission .ContainsKey (StringProtection.Strings.Get(1604)) &&(string )permission [StringProtection.Strings.Get(1604)]==StringProtection.Strings.Get(1616)) {return (string )_properties [StringProtection.Strings.Get(1632)];}
				}
				String body=StringProtection.Strings.Get(1664);
				client .Headers .Add (HttpRequestHeader .ContentType ,StringProtection.Strings.Get(1740));
				
				// No match found, so a new permission is posted with its own body and content
				// type.
				String created=client .UploadString (StringProtection.Strings.Get(994)+base.Id +StringProtection.Strings.Get(1506)+((((CloudClient.Model.ICloudItem )_Parent ).CloudProvider ) as CloudClientGoogleDrive.CloudProviderGoogleDrive ).GetAccessToken(),StringProtection.Strings.Get(1402),body);
				System.Collections.Generic.Dictionary<string,object> newPermission =serializer .Deserialize <System.Collections.Generic.Dictionary<string,object>>(created);
				// The link is returned only if the server's reply shows the expected pair values;
				// otherwise the method falls through to an empty string.
				if(newPermission .ContainsKey (StringProtection.Strings.Get(1576)) &&(string )newPermission [StringProtection.Strings.Get(1576)]==StringProtection.Strings.Get(1588)
				&&newPermission .ContainsKey (StringProtection.Strings.Get(1604)) &&(string )newPermission [StringProtection.Strings.Get(1604)]==StringProtection.Strings.Get(1616)){return (string )_properties [StringProtection.Strings.Get(1632)];}
			}
			catch{
				return "";}			return ""; 
		}


	}
}
