/*
 * Represents one remote file of a cloud storage service in the shared ICloudFile model, built from
 * a property dictionary returned by the service. Load reads the name, id, parent id, timestamps
 * and size from that dictionary and keeps it, so later calls can look up more keys in it. Rename,
 * Delete, Move, GetThumbnail and GetShareLink each build a request URL, sign it with an OAuth
 * header made from the provider's access token and secret, and send it through WebClient. Where
 * the server replies with JSON, they copy the new id and times back into the file. The parent
 * folder object is optional: Rename, Delete and Move return false without it, and FullPath creates
 * one from Parent_Id on first read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Runtime.CompilerServices;
using CloudClient.Model;
using StringProtection;

namespace CloudClientCloudCopy
{
    class CloudFileCopy : ICloudFile
    {
        /// <summary>
        /// Raw property dictionary kept by Load. GetThumbnail and OpenInWebBrowser look up further
        /// keys in it, and both constructors set it through Load before either can be called.
        /// </summary>
        Dictionary<string, object> JSON;
        /// <summary>
        /// Cached thumbnail bytes. Only a successful download sets this field, so a failed or
        /// missing thumbnail is tried again on the next call.
        /// </summary>
        byte[] thumbdata;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public CloudFileCopy(Dictionary<string, object> properties, ICloudFolder parent)
        {
            // The parent must not be null, because its CloudProvider is read on the next line.
            _Parent = parent;
            CloudProvider = parent.CloudProvider;

            Load(properties);
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public CloudFileCopy(Dictionary<string, object> properties, CloudProviderCopy provider)
        {
            // With no parent object, Rename, Delete and Move return false until FullPath builds a
            // parent from Parent_Id.
            _Parent = null;
            CloudProvider = provider;

            Load(properties);
        }

        public override string FullPath
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // Reading FullPath has a side effect. It stores a newly built CloudCopyFolder in
                // _Parent, after which Rename, Delete and Move no longer stop at their null-parent
                // check.
                if (_Parent == null && Parent_Id !=null)
                {
                    _Parent = new CloudCopyFolder(Parent_Id, (CloudProviderCopy)CloudProvider);
                }
                if (_Parent != null)
                {
                    // The parent's path and the name are joined with the string from
                    // StringTable.Get(178). Move and UpdateFullPath use the same string to join an
                    // id and a name.
                    return (_Parent).FullPath + StringTable.Get(178) + Name;
                }
                // This is reached only when both _Parent and Parent_Id are null, and then the name
                // alone is the path.
                return Name;
            }
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void Load(Dictionary<string, object> properties)
        {
            this.JSON = properties;
            
            // The Name and Id keys must exist and hold strings. A missing key throws
            // KeyNotFoundException and a non-string value throws InvalidCastException, and either
            // exception leaves the constructor.
            Name = (string)properties[StringTable.Get(184)];

            Id = (string)properties[StringTable.Get(196)];
            // Parent_Id is everything before the last '/' of Id, so "/docs/a.txt" gives "/docs".
            // An Id without '/' makes LastIndexOf return -1, and Substring then throws.
            Parent_Id = Id.Substring(0, Id.LastIndexOf('/'));

            if (properties.ContainsKey(StringTable.Get(208)) && properties[StringTable.Get(208)] != null)
            {
                // The value is unboxed as int, so it must arrive as an Int32. The seconds are
                // multiplied by 1000L into milliseconds using long arithmetic: 1,500,000,000 s
                // becomes 1,500,000,000,000, which would overflow int. The created and updated
                // times both come from this one key.
                CreatedTime = CloudProviderCopy.DecodeDate((int)properties[StringTable.Get(208)]*1000L);
                UpdatedTime = CloudProviderCopy.DecodeDate((int)properties[StringTable.Get(208)]*1000L);
            }

            if (properties.ContainsKey(StringTable.Get(238)) && properties[StringTable.Get(238)] !=null)
            {
                // Calling ToString and then long.Parse accepts either a number or a numeric
                // string. A missing or null entry leaves Size at 0.
                Size = long.Parse((properties[StringTable.Get(238)].ToString()));
            }
            else
            {
                Size =0;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override CloudResult Rename(string new_name)
        {
            if (_Parent == null)
            {
                // Without a parent object, no request is made.
                return false;
            }
            WebClient w = new WebClient();
            try
            {
                // The id is URI-escaped and the new name encoded.
                string URL = StringTable.Get(0) + Uri.EscapeUriString(this.Id) + StringTable.Get(250) + OAuthSigner.UrlEncode(new_name) + StringTable.Get(266);

                // The signature covers the URL and the method string from StringTable.Get(300).
                // UploadString below is passed the same method string, so the two must change
                // together or the signature will not match the request.
                var authorization = OAuthSigner.GetAuthorizationHeader(((CloudProviderCopy)this.CloudProvider).GetAccessToken(), ((CloudProviderCopy)this.CloudProvider).GetAccessTokenSecret(), URL, StringTable.Get(300));

                w.Encoding = Encoding.UTF8;
                w.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                w.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                w.Headers.Add(StringTable.Get(148), authorization);
                
                try
                {
                    // A body of "{}" is sent because UploadString needs authorization body, even though the
                    // new name travels in the URL.
                    string json = w.UploadString(URL, StringTable.Get(300), "{}");

                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    serializer.MaxJsonLength = Int32.MaxValue;

                    // The reply's object under StringTable.Get(326) carries the new Id. The local
                    // Name is set from the argument, not from the reply.
                    var parsedjson = (Dictionary<string, object>)serializer.Deserialize<Dictionary<string, object>>(json)[StringTable.Get(326)];
                    Name = new_name;
                    Id = (string)parsedjson[StringTable.Get(196)];
                    if (parsedjson.ContainsKey(StringTable.Get(208)) && parsedjson[StringTable.Get(208)] != null)
                    {
                        // Here the time arrives as a string and is parsed with int.Parse, whereas
                        // Load unboxes an int. The result is again seconds times 1000.
                        CreatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)parsedjson[StringTable.Get(208)]) * 1000L);
                        UpdatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)parsedjson[StringTable.Get(208)]) * 1000L);
                    }
                }
                catch (WebException ex)
                {
                    // Any exception thrown while handling the error response, or anywhere else in
                    // the request, reaches the outer catch, which also returns false.
                    var stream = new StreamReader(((HttpWebResponse)(ex.Response)).GetResponseStream());
                    var responsetext = stream.ReadToEnd();
                    return false;
                }
                
                return true;
            }
            catch
            {
                return false;

            }
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override bool Touch(DateTime created, DateTime modified)
        {
            return false;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            WebClient w = new WebClient();
            try
            {
                // The delete URL is only the base from StringTable.Get(0) plus the escaped Id. The
                // method string StringTable.Get(342) is used both for signing and for
                // UploadString.
                string URL = StringTable.Get(0) + Uri.EscapeUriString(this.Id);

                var authorization = OAuthSigner.GetAuthorizationHeader(((CloudProviderCopy)CloudProvider).GetAccessToken(), ((CloudProviderCopy)CloudProvider).GetAccessTokenSecret(), URL, StringTable.Get(342));
                w.Encoding = Encoding.UTF8;
                w.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                w.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                w.Headers.Add(StringTable.Get(148), authorization);
                w.UploadString(URL, StringTable.Get(342), "{}");
                // The cached listing of the parent is changed only after the server call succeeds,
                // so authorization failed delete leaves the local view untouched.
                if (_Parent != null && (_Parent).Files !=null)
                {
                    _Parent.Files.Remove(this);
                }
                return true;
            }
            catch
            {
                return false;

            }
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override CloudResult Move(ICloudFolder new_parent)
        {
            if (_Parent == null)
            {
                return false;
            }
            // A move to the current parent returns false before any request is sent.
            if (new_parent == this.Parent)
            {
                return false;
            }
            WebClient w = new WebClient();
            try
            {
                // The target is the destination folder id, the separator and the name, URL-encoded
                // together.
                string URL = StringTable.Get(0) + Uri.EscapeUriString(this.Id) + StringTable.Get(358) + OAuthSigner.UrlEncode(new_parent.Id + StringTable.Get(178) + this.Name);

                var authorization = OAuthSigner.GetAuthorizationHeader(((CloudProviderCopy)CloudProvider).GetAccessToken(), ((CloudProviderCopy)CloudProvider).GetAccessTokenSecret(), URL, StringTable.Get(300));
                w.Encoding = Encoding.UTF8;
                w.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                w.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                w.Headers.Add(StringTable.Get(148), authorization);
                try
                {
                    string json = w.UploadString(URL, StringTable.Get(300), "{}");

                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    serializer.MaxJsonLength = Int32.MaxValue;

                    var parsedjson = (Dictionary<string, object>)serializer.Deserialize<Dictionary<string, object>>(json)[StringTable.Get(326)];
                    // Only Id and the times are taken from the reply. Name stays the same, and
                    // Parent_Id is not recomputed here; UpdateFullPath rebuilds it from Parent.
                    Id = (string)parsedjson[StringTable.Get(196)];
                    if (parsedjson.ContainsKey(StringTable.Get(208)) && parsedjson[StringTable.Get(208)] != null)
                    {
                        CreatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)parsedjson[StringTable.Get(208)]) * 1000L);
                        UpdatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)parsedjson[StringTable.Get(208)]) * 1000L);
                    }
                }
                catch (WebException ex)
                {
                    var stream = new StreamReader(((HttpWebResponse)(ex.Response)).GetResponseStream());
                    var responsetext = stream.ReadToEnd();
                    return false;
                }

                // The local lists change only after the server call has succeeded. The file leaves
                // the old parent's Files, and it joins the new parent's Files only when that list
                // is not null.
                if (_Parent != null && (_Parent).Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                _Parent = new_parent;
                if (new_parent.Files != null)
                {
                    new_parent.Files.Add(this);
                }
                return true;
            }
            catch
            {
                return false;

            }
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override CloudResult Copy(ICloudFolder new_parent)
        {
            return false;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override IDownloader CreateDownloader(ref string error)
        {
            // The downloader is given this file object itself.
            CopyHttpDownloader downloader = new CopyHttpDownloader(this);
            return downloader;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override byte[] GetThumbnail()
        {
            // A cached thumbnail is returned without sending a request.
            if (thumbdata !=null)
            {
                return thumbdata;
            }
            // A thumbnail is fetched only when the stored properties hold a non-null value under
            // StringTable.Get(404); otherwise the method returns null.
            if (JSON.ContainsKey(StringTable.Get(404)) && JSON[StringTable.Get(404)]!=null)
            {
                try
                {
                    string path = JSON[StringTable.Get(404)] as string;
                    // The request URL is the prefix from StringTable.Get(418) plus Id, with every
                    // occurrence of StringTable.Get(472) replaced by StringTable.Get(486).
                    path = StringTable.Get(418) + 
                    base.Id.Replace(StringTable.Get(472), StringTable.Get(486));
                    WebClient w = new WebClient();

                    var authorization = OAuthSigner.GetAuthorizationHeader(((CloudProviderCopy)CloudProvider).GetAccessToken(), ((CloudProviderCopy)CloudProvider).GetAccessTokenSecret(), path, StringTable.Get(66));
                    w.Encoding = Encoding.UTF8;
                    w.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                    w.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                    w.Headers.Add(StringTable.Get(148), authorization);

                    // The header is signed with the method string StringTable.Get(66), and
                    // DownloadData issues a GET. The bytes are cached in thumbdata before they are
                    // returned.
                    thumbdata = w.DownloadData(path);
                    return thumbdata;
                }
                catch (WebException w)
                {
                    if (w.Response != null)
                    {
                        var stream = new StreamReader(((HttpWebResponse)(w.Response)).GetResponseStream());
                        var responsetext = stream.ReadToEnd();
                    }
                    // A WebException returns null at once. Any other exception falls through the
                    // empty catch to the final return null, so callers see null for every failure.
                    return null;
                }
                catch
                {
                }
            }
            return null;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            if (JSON.ContainsKey(StringTable.Get(514)) && JSON[StringTable.Get(514)] != null)
            {
                try
                {
                    string path = JSON[StringTable.Get(514)] as string;
                    Uri uri;
                    // Only an absolute http or https URL is passed to Process.Start. Any other
                    // value is ignored, and exceptions from starting the browser are swallowed.
                    if (Uri.TryCreate(path, UriKind.Absolute, out uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(uri.AbsoluteUri);
                    }
                    return;
                }
                catch
                {

                }
            }
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string GetDownloadUrl()
        {

            return "";
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            try
            {
                WebClient w = new WebClient();
                string URL = StringTable.Get(524);

                var authorization = OAuthSigner.GetAuthorizationHeader(((CloudProviderCopy)CloudProvider).GetAccessToken(), ((CloudProviderCopy)CloudProvider).GetAccessTokenSecret(), URL, StringTable.Get(590));
                w.Encoding = Encoding.UTF8;
                w.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                w.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                w.Headers.Add(StringTable.Get(148), authorization);

                // The request body is built by concatenating template strings around Name and Id.
                string jsonstring = StringTable.Get(602) + Name + StringTable.Get(660) + Id + StringTable.Get(694);

                // This UploadString overload sends the body with POST. The reply's value under
                // StringTable.Get(514), the same key that OpenInWebBrowser reads, is returned as
                // the link.
                var json = w.UploadString(URL, jsonstring);

                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                serializer.MaxJsonLength = Int32.MaxValue;

                var parsedjson = serializer.Deserialize<Dictionary<string, object>>(json);
                return (string)parsedjson[StringTable.Get(514)];
            }
            catch
            {

            }
            // Every failure, from a network error to a missing key, returns an empty string.
            return "";
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal void UpdateFullPath()
        {
            // Parent must be set, because Parent_Id and Id are both rebuilt from its current Id.
            // For a parent Id "/docs" and Name "a.txt", Parent_Id becomes "/docs" and Id becomes
            // "/docs", then the joiner, then "a.txt". Nothing else in this class carries a
            // parent's new Id into the file.
            Parent_Id = Parent.Id;
            Id = Parent.Id + StringTable.Get(178) + Name;

        }
    }
}
