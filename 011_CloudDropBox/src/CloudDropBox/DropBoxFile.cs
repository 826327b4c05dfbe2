/*
 * Represents one file in a cloud storage account and carries out its remote operations over HTTP.
 * A deserialized JSON dictionary is passed to LoadProperties, which derives Id, Name, Parent_Id,
 * the timestamps and Size from it; Rename and Move feed the server's reply back through the same
 * method. Rename, Delete, Move and Copy return false without any request while no parent folder is
 * attached. Each of them sends the provider's access token in a request header, and after success
 * it updates the affected folders' Files collections. Thumbnails are cached after the first
 * successful fetch, and downloads are delegated to DropBoxFileDownloader.
 */
namespace CloudDropBox;

using System;
using CloudClient;
using CloudClient.CloudDropBox;
using CloudClient.Model;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE;

internal class DropBoxFile : ICloudFile
{
    /// <summary>
    /// The dictionary last accepted by LoadProperties; it is replaced on each load that passes the
    /// guard check.
    /// </summary>
    private Dictionary<string, object> _Properties;
    /// <summary>
    /// Set only by a successful download in GetThumbnail, so a skipped or failed fetch is tried
    /// again on the next call.
    /// </summary>
    private byte[] _Thumbnail;
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropBoxFile(Dictionary<string, object> properties,ICloudFolder parent)
    {
        CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
        _Parent = parent;
        // parent must not be null, because its CloudProvider is read here.
        CloudProvider = parent.CloudProvider;
        LoadProperties(properties);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropBoxFile(Dictionary<string, object> properties, CloudProviderDropBox provider)
    {
        CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
        // With no parent, the mutating methods return false until FullPath builds a parent from
        // Parent_Id.
        _Parent = null;
        CloudProvider = provider;
        LoadProperties(properties);
    }
    
    public override string FullPath
    { [MethodImpl(MethodImplOptions.NoInlining)] get
        {
            // Reading FullPath creates the parent folder from Parent_Id on first use and stores it
            // in _Parent, which also lets Rename, Delete, Move and Copy run afterwards.
            if (_Parent == null && Parent_Id != null)
            {
                _Parent = new global::CloudDropBox.DropBoxFolder(Parent_Id, (CloudProviderDropBox)CloudProvider);
            }

            if (_Parent != null)
            {
                // Built recursively: the parent's FullPath, the same string LoadProperties splits
                // Id on, then Name.
                return _Parent.FullPath + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + Name;
            }

            return Name;
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadProperties(Dictionary<string, object> properties)
    {
        // When this check fails nothing is assigned, and every field keeps its previous value.
        if (MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(0))
        {
            _Properties = properties;
            // The Dictionary indexer throws KeyNotFoundException if the key is missing, and a
            // non-string value fails the cast.
            Id = (string)properties[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(162)];
            // Name is the text after the last occurrence of the split string. For an Id of A, the
            // split string, then B, Name is B; if the string is absent, LastIndexOf gives -1 and
            // Name is the whole Id.
            Name = Id.Substring(Id.LastIndexOf(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156)) + 1);
            // Parent_Id is the text before that last occurrence (A in the example). If the string
            // is absent, Substring(0, -1) throws ArgumentOutOfRangeException.
            Parent_Id = Id.Substring(0, Id.LastIndexOf(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156)));
            System.DateTime parsedTime;
            // CreatedTime and UpdatedTime are both parsed from the same key, so they end up equal.
            // A failed parse yields DateTime.MinValue, and RoundtripKind keeps any time-zone kind
            // that is in the text.
            System.DateTime.TryParse((string)properties[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(174)], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsedTime);
            CreatedTime = parsedTime;
            DateTime.TryParse((string)properties[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(174)], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsedTime);
            UpdatedTime = parsedTime;
            // Going through ToString accepts a numeric or a string value. Non-numeric text throws
            // FormatException.
            Size = long.Parse(properties[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(194)].ToString());
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override CloudResult Rename(string newName)
    {
        if (_Parent == null)
        {
            return false;
        }

        var wc = new WebClient();

        try
        {
            // Keeps everything in Id up to the last split string and puts newName in place of the
            // old name.
            var newPath = this.Id.Substring(0, this.Id.LastIndexOf(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156))) + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + newName;

            string jsonData = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(208) + CloudProviderDropBox.UrlEncode(Id) +
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(258) + CloudProviderDropBox.UrlEncode(newPath);

            wc.Headers.Add(
                HttpRequestHeader.ContentType,
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(280)
            );

            wc.Headers.Add(
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98),
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (
                    CloudProvider as CloudProviderDropBox
                ).GetAccessToken()
            );

            // Both paths go into the URL of a GET request made by DownloadString. The Content-Type
            // header is added anyway.
            string response = wc.DownloadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(316)
                    + jsonData);

            var sda = new JavaScriptSerializer();
            var dres = sda.Deserialize<Dictionary<string, object>>(response);

            // The server's reply is reloaded, so Id, Name and Parent_Id now reflect the new path.
            LoadProperties(dres);

            return true;
        }
        catch
        {
            // Any network, HTTP-status, JSON or missing-key exception returns false and leaves the
            // object unchanged, unless LoadProperties had already partly run.
            return false;
        }

    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool Touch(DateTime createdTime, DateTime updatedTime)
    {
        // Timestamps cannot be changed through this class, so it reports failure on every call.
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override CloudResult Delete()
    {
        if (_Parent == null)
        {
            return false;
        }

        var wc = new WebClient();

        try
        {
            wc.Headers.Add(
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98),
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (
                    CloudProvider as CloudProviderDropBox
                ).GetAccessToken()
            );

            // The response body is ignored: only the absence of an exception counts as success.
            wc.DownloadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(398)
                    + CloudProviderDropBox.UrlEncode(Id));

            // The local Files collection changes only after the request succeeds. Files can be
            // null, in which case nothing is updated.
            if (_Parent != null && _Parent.Files != null)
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override CloudResult Move(ICloudFolder destination)
    {
        if (_Parent == null)
        {
            return false;
        }

        // Interface == compares references, so moving to the current parent object is rejected
        // without a request.
        if (destination == Parent)
        {
            return false;
        }

        var wc = new WebClient();

        try
        {
            // The target path is destination.Id joined with the unchanged Name, sent to the same
            // request URL as Rename.
            string arguments = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(208) + CloudProviderDropBox.UrlEncode(Id)
                    + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(258) + CloudProviderDropBox.UrlEncode(destination.Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + Name);

            wc.Headers.Add(
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98),
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (
                    CloudProvider as CloudProviderDropBox
                ).GetAccessToken()
            );

            string response = wc.DownloadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(316) + arguments);
            var sda = new JavaScriptSerializer();
            var dres = sda.Deserialize<Dictionary<string, object>>(response);
            // Reloading takes Id and Parent_Id from the reply, so they point into the destination.
            LoadProperties(dres);

            // This must run before _Parent is reassigned, or the file would be removed from the
            // destination instead of the old folder.
            if (_Parent != null && _Parent.Files != null)
            {
                _Parent.Files.Remove(this);
            }

            _Parent = destination;
            if (destination.Files != null)
            {
                destination.Files.Add(this);
            }

            return true;
        }
        catch
        {
            return false;
        }

    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override CloudResult Copy(ICloudFolder destination)
    {
        if (_Parent == null)
        {
            return false;
        }

        if (destination == Parent)
        {
            return false;
        }

        var wc = new WebClient();

        try
        {
            string arguments = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(208) + CloudProviderDropBox.UrlEncode(Id)
                    + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(258) + CloudProviderDropBox.UrlEncode(destination.Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + Name);

            wc.Headers.Add(
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98),
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (
                    CloudProvider as CloudProviderDropBox
                ).GetAccessToken()
            );

            // The reply describes the new copy, which gets its own object parented to destination.
            // This instance keeps its identity.
            string response = wc.DownloadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(520) + arguments);
            var sda = new JavaScriptSerializer();
            var dres = sda.Deserialize<Dictionary<string, object>>(response);
            var dc = new DropBoxFile(dres, destination);

            if (destination.Files != null)
            {
                destination.Files.Add(dc);
            }

            return true;
        }
        catch
        {
            return false;
        }

    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override IDownloader CreateDownloader(ref string message)
    {
        // message is not touched.
        return new DropBoxFileDownloader(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override byte[] GetThumbnail()
    {
        if (_Thumbnail != null)
        {
            return _Thumbnail;
        }

        // No occurrence of this string in Name means no thumbnail is attempted, and the method
        // returns null.
        int dotIndex = Name.LastIndexOf(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(602));
        if (dotIndex < 0)
        {
            return null;
        }

        // The extension keeps its leading matched character and is lower-cased before the lookup.
        string extension
            = Name.Substring(
                dotIndex
            ).ToLower();

        string extensions = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(608);

        // This is a substring test against one string, so any extension that appears anywhere
        // inside that string matches.
        if (extensions.Contains(extension))
        {
            try
            {
                string url
                    = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(724)
                        + Id;

                var wc = new WebClient();

                wc.Headers.Add(
                    MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98),
                    MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (
                        CloudProvider as CloudProviderDropBox
                    ).GetAccessToken()
                );
                // Cached only on success. Errors are swallowed, the method falls through to null,
                // and the next call retries.
                _Thumbnail = wc.DownloadData(url);
                return _Thumbnail;
            }
            catch
            { }
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OpenInWebBrowser()
    {
        try
        {
            // Opens the same fixed address for every file, because no Id is involved. Failures to
            // start the process are ignored.
            System.Diagnostics.Process.Start(
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(832)
            );
        }
        catch
        { }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GetDownloadUrl()
    {
        // The returned URL contains the escaped Id and the access token as plain text, so whoever
        // holds the string holds the credential. It starts with the same string
        // DropBoxFileDownloader uses.
        return MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0)
                    + Uri.EscapeDataString(Id)
                        + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(876)
                        + (CloudProvider as CloudProviderDropBox).GetAccessToken();
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GetShareLink()
    {
        try
        {
            var wc = new WebClient();

            wc.Headers.Add(
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98),
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (
                    CloudProvider as CloudProviderDropBox
                ).GetAccessToken()
            );

            // UploadString sends an empty body with WebClient's default POST method, with Id
            // appended to the URL.
            string response
                = wc.UploadString(
                    MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(908) + Id,
                    ""
                );

            var sda = new JavaScriptSerializer();
            Dictionary<string, object> dres
                = sda.Deserialize<Dictionary<string, object>>(response);

            // Returns the value of key 986 when the reply has it. A reply without it and any
            // failure both give an empty string, so a caller cannot tell them apart.
            if (dres.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(986)))
            {
                return (string)dres[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(986)];
            }

            return "";
        }
        catch
        {
            return "";
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void UpdatePathFromParent()
    {
        // Parent must not be null. Id and Parent_Id are rebuilt from the parent's current Id and
        // the unchanged Name.
        Parent_Id = Parent.Id;
        Id = Parent.Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + Name;
    }
}
