/*
 * Represents one file of CloudProviderDropBox. It fills Id, Name, Parent_Id, the times and Size
 * from a property dictionary deserialized from JSON. Each remote operation sends an HTTP request
 * carrying a header built from string 128 plus the provider's
 * MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL() value, then updates local state from the reply. Rename
 * and Move reload this same object through LoadProperties, while Copy builds a new instance for
 * the destination. Operations that need a parent return false while _Parent is null, and reading
 * FullPath fills _Parent from Parent_Id. Errors are swallowed and reported as false, null or an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using FAANGNNNCICDKBJEHLAPBEDHHKIANGAGNDDJ;
using AirExplorer;
using CloudClient.Export;

namespace FAANGNNNCICDKBJEHLAPBEDHHKIANGAGNDDJ {

/// <summary>
/// _Parent, Id, Name, Parent_Id, the times and Size are not declared here. They are inherited from
/// the base and assigned by the constructors, FullPath, LoadProperties, Move and
/// UpdateIdFromParent.
/// </summary>
internal class DropBoxFile : CloudClient.Model.ICloudFile
{
	// Fields
	private Dictionary<string, object> _properties;
	/// <summary>
	/// Cached thumbnail bytes. The first successful GetThumbnail download fills it and nothing
	/// clears it, so later calls skip the network.
	/// </summary>
	private byte[] _thumbnail;

	/// <summary>
	/// The static call runs before any state is set. CloudProvider is read from folder, so a null
	/// folder throws NullReferenceException.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DropBoxFile(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder folder)
	{
		CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FDICBJOLBBHOABCFCMCGFEDHMFMKKNOMFPKI();
		this._Parent = folder;
		base.CloudProvider = folder.CloudProvider;
		this.LoadProperties(properties);
	}

	/// <summary>
	/// Builds a file with no parent object. Until FullPath creates one from Parent_Id, Rename,
	/// Delete, Move and Copy all return false without sending a request.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DropBoxFile(Dictionary<string, object> properties, CloudClientCloudDropBox.CloudProviderDropBox provider)
	{
		CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FDICBJOLBBHOABCFCMCGFEDHMFMKKNOMFPKI();
		this._Parent = null;
		base.CloudProvider = provider;
		this.LoadProperties(properties);
	}

	// Properties
	public override string FullPath
	{
		// Lazily creates the parent from Parent_Id and the provider, then joins the parent's
		// FullPath, the separator string at 156 and Name. With no Parent_Id the result is just
		// Name. The created parent stays in _Parent, which also lets the remote operations below
		// run.
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			if (this._Parent == null && base.Parent_Id != null)
			{
				this._Parent = new DMLACDHLNKHIBBGCBLPFEELEHODGIMGLDLHD(base.Parent_Id, (CloudClientCloudDropBox.CloudProviderDropBox)base.CloudProvider);
			}
			if (this._Parent != null)
			{
				return (this._Parent.FullPath + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + base.Name);
			}
			return base.Name;
		}
	}

	// Methods
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void LoadProperties(Dictionary<string, object> properties)
	{
		// When this check returns true, nothing is loaded and every property keeps its previous
		// value.
		if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(0))
		{
			return;
		}
		// The raw dictionary is kept as given. Key 162 must be present or the indexer throws
		// KeyNotFoundException before any base property changes.
		this._properties = properties;
		base.Id = (string)properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(162)];
		// Name is the text after the last separator and Parent_Id the text before it: an Id of A,
		// separator, B, separator, C gives Name C and Parent_Id A, separator, B. An Id with no
		// separator gives Name equal to Id, but Substring(0, -1) then throws
		// ArgumentOutOfRangeException.
		base.Name = base.Id.Substring(base.Id.LastIndexOf(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156)) + 1);
		base.Parent_Id = base.Id.Substring(0, base.Id.LastIndexOf(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156)));
		DateTime result;
		// Created and updated times both read key 174. Text that fails to parse leaves result at
		// DateTime.MinValue instead of throwing, and RoundtripKind keeps the Kind the text states.
		DateTime.TryParse((string)properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(174)], null, DateTimeStyles.RoundtripKind, out result);
		base.CreatedTime = result;
		DateTime.TryParse((string)properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(174)], null, DateTimeStyles.RoundtripKind, out result);
		base.UpdatedTime = result;
		// The value goes through ToString so it may arrive as a number or a string. Non-numeric
		// text makes long.Parse throw.
		base.Size = long.Parse(properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(194)].ToString());
	}

	/// <summary>
	/// Renames within the same folder: the new path keeps everything before the last separator of
	/// Id and appends newName. The old Id and the new path are each passed through
	/// PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL, joined with strings 208 and 258, and sent to 316. The
	/// reply then replaces Id, Name and Parent_Id.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Rename(string newName)
	{
		if (this._Parent == null)
		{
			return false;
		}
		WebClient webClient = new WebClient();
		try
		{
			string text = base.Id.Substring(0, base.Id.LastIndexOf(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156))) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + newName;
			string text2 = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(208) + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(base.Id) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(258) + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(text);
			webClient.Headers.Add(HttpRequestHeader.ContentType, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(280));
			webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (base.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
			string result = webClient.DownloadString(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(316) + text2);
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
			{
				MaxJsonLength = 0x7FFFFFFF
			};
			Dictionary<string, object> properties = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
			this.LoadProperties(properties);
			return true;
		}
		catch
		{
		}
		// Reached on any exception. An exception thrown before LoadProperties runs leaves Id and
		// Name unchanged.
		return false;
	}

	/// <summary>
	/// Timestamps cannot be changed through this class, so callers always get false.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Touch(DateTime created, DateTime modified)
	{
		return false;
	}

	/// <summary>
	/// Sends the encoded Id to the endpoint at 398 and discards the reply body. This file is
	/// removed from the parent's Files list only after the request returns, so a failed call leaves
	/// the listing as it was.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Delete()
	{
		if (this._Parent == null)
		{
			return false;
		}
		WebClient webClient = new WebClient();
		try
		{
			webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (base.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
			webClient.DownloadString(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(398) + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(base.Id));
			if (this._Parent != null && this._Parent.Files != null)
			{
				this._Parent.Files.Remove(this);
			}
			return true;
		}
		catch
		{
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Move(CloudClient.Model.ICloudFolder destination)
	{
		if (this._Parent == null)
		{
			return false;
		}
		// Moving into the object returned by base.Parent is refused before any request is made.
		if (destination == base.Parent)
		{
			return false;
		}
		WebClient webClient = new WebClient();
		try
		{
			// The target path is destination.Id, the separator and the unchanged Name, so the file
			// keeps its name in the new folder.
			string query = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(208) + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(base.Id) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(258) + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(destination.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + base.Name);
			webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (base.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
			string result = webClient.DownloadString(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(316) + query);
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
			{
				MaxJsonLength = 0x7FFFFFFF
			};
			Dictionary<string, object> properties = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
			// Properties are reloaded before either Files list changes, so a reply that fails to
			// deserialize leaves both lists untouched.
			this.LoadProperties(properties);
			if (this._Parent != null && this._Parent.Files != null)
			{
				this._Parent.Files.Remove(this);
			}
			// _Parent is switched only after removal from the old list. The file is appended to
			// destination.Files only when that list is non-null.
			this._Parent = destination;
			if (destination.Files != null)
			{
				destination.Files.Add(this);
			}
			return true;
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Uses the same query as Move but sends it to the endpoint at 520. This object is left
	/// unchanged; a new DropBoxFile built from the reply, with destination as its parent, is
	/// attached instead.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool Copy(CloudClient.Model.ICloudFolder destination)
	{
		if (this._Parent == null)
		{
			return false;
		}
		if (destination == base.Parent)
		{
			return false;
		}
		WebClient webClient = new WebClient();
		try
		{
			string query = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(208) + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(base.Id) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(258) + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(destination.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + base.Name);
			webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (base.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
			string result = webClient.DownloadString(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(520) + query);
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
			{
				MaxJsonLength = 0x7FFFFFFF
			};
			Dictionary<string, object> properties = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
			DropBoxFile copy = new DropBoxFile(properties, destination);
			if (destination.Files != null)
			{
				destination.Files.Add(copy);
			}
			return true;
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Returns a new DropBoxHttpDownloader for this file on every call; message is not written.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override CloudClient.Model.IDownloader CreateDownloader(ref string message)
	{
		DropBoxHttpDownloader downloader = new DropBoxHttpDownloader(this);
		return downloader;
	}

	/// <summary>
	/// A thumbnail is fetched only when the lowercase extension, taken from the last occurrence of
	/// string 602 in Name, is a substring of the list string 608. Names without that marker return
	/// null. A failed download returns null and is not cached, so the next call tries again.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override byte[] GetThumbnail()
	{
		if (this._thumbnail != null)
		{
			return this._thumbnail;
		}
		int extensionStart = base.Name.LastIndexOf(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(602));
		if (extensionStart < 0)
		{
			return null;
		}
		string text = base.Name.Substring(extensionStart).ToLower();
		string text2 = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(608);
		if (text2.Contains(text))
		{
			try
			{
				string text3 = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(724) + base.Id;
				WebClient webClient = new WebClient();
				webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (base.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
				this._thumbnail = webClient.DownloadData(text3);
				return this._thumbnail;
			}
			catch
			{
			}
		}
		return null;
	}

	/// <summary>
	/// Starts the fixed target at 832 through Process.Start; any failure to start is ignored.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void OpenInWebBrowser()
	{
		try
		{
			Process.Start(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(832));
		}
		catch
		{
		}
	}

	/// <summary>
	/// Builds the URL without a request: prefix 0, the escaped Id, string 876 and the provider's
	/// MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL() value. DropBoxHttpDownloader starts its request with
	/// the same prefix and escaped Id.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override string GetDownloadUrl()
	{
		return PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + Uri.EscapeDataString(base.Id) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(876) + (base.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL();
	}

	/// <summary>
	/// UploadString with an empty body sends a POST to 908 plus Id. The link is the reply's value
	/// under key 986; a missing key or any failure gives an empty string rather than null.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override string GetShareLink()
	{
		try
		{
			WebClient webClient = new WebClient();
			webClient.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (base.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
			string s = webClient.UploadString(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(908) + base.Id, "");
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
			{
				MaxJsonLength = 0x7FFFFFFF
			};
			Dictionary<string, object> response = javaScriptSerializer.Deserialize<Dictionary<string, object>>(s);
			if (response.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(986)))
			{
				return (string)response[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(986)];
			}
			return "";
		}
		catch
		{
		}
		return "";
	}

	/// <summary>
	/// Rebuilds Parent_Id and Id from the current Parent's Id and keeps Name, so parent Id P gives
	/// Id P, separator, Name. Parent must be non-null or this throws.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void UpdateIdFromParent()
	{
		base.Parent_Id = base.Parent.Id;
		base.Id = base.Parent.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(156) + base.Name;
	}
}
}
