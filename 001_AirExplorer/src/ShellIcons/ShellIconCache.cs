/*
 * Caches shell icons by extension key in four dictionaries, one for each view size, and caches
 * file type names in a shared table. The static constructor creates the single shared instance,
 * and its constructor fills every dictionary with special-folder icons through Init before adding
 * a resource icon for two fixed keys. GetFileIcon returns a cached icon when one exists; otherwise
 * it asks the shell. Thumbnails and Tile take the icon from the system image list by index, and
 * Details and SmallIcon get it straight from SHGetFileInfo. GetDisplayName reads type names that
 * GetFileIcon records as a side effect.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using System.Collections;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ShellIcons
{
	internal class ShellIconCache
	{
		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_DISPLAYNAME = 0x200;
		private const uint SHGFI_TYPENAME = 0x400;
		private const uint SHGFI_SYSICONINDEX = 0x4000;
		private const uint SHGFI_LARGEICON = 0x0;
		private const uint SHGFI_SMALLICON = 0x1;
		private const uint SHGFI_OPENICON = 0x2;
		private const uint SHGFI_SHELLICONSIZE = 0x4;
		private const uint SHGFI_PIDL = 0x8;
		private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
		private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
		private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
		private const int SHIL_EXTRALARGE = 0x2;
		private const int SHIL_JUMBO = 0x4;
		private const int ILD_TRANSPARENT = 0x1;
		private const Environment.SpecialFolder CSIDL_NETWORK = (Environment.SpecialFolder)18;

		/// <summary>
		/// The first word of each name is the key's icon size and the last word is the view mode;
		/// GetIconDictionary maps each IconSize value to one of these four.
		/// </summary>
		private Dictionary<string, Icon> SmallDocIconsLargeMode;
		private Dictionary<string, Icon> LargeDocIconsLargeMode;
		private Dictionary<string, Icon> SmallDocIconsSmallMode;
		private Dictionary<string, Icon> LargeDocIconsSmallMode;
		/// <summary>
		/// Maps the same keys to shell type-name strings, whether they come from extensions or from
		/// special-folder keys.
		/// </summary>
		private Hashtable typeNames;

		private static ShellIconCache instance;

		public static ShellIconCache Instance {
			get { return instance; }
		}

		/// <summary>
		/// Init must run while the dictionaries are empty, because AddSpecialFolder uses Add, which
		/// throws on a duplicate key.
		/// </summary>
		public ShellIconCache()
		{
			SmallDocIconsLargeMode = new Dictionary<string, Icon>();
			LargeDocIconsLargeMode = new Dictionary<string, Icon>();
			SmallDocIconsSmallMode = new Dictionary<string, Icon>();
			LargeDocIconsSmallMode = new Dictionary<string, Icon>();
			typeNames = new Hashtable();
			Init();
			Icon iconE = CloudClient.Properties.Resources.Encoded;
			SmallDocIconsLargeMode.Add(".cloudencoded", iconE);
			SmallDocIconsLargeMode.Add(".cloudencoded2", iconE);
			LargeDocIconsLargeMode.Add(".cloudencoded", iconE);
			LargeDocIconsLargeMode.Add(".cloudencoded2", iconE);
			SmallDocIconsSmallMode.Add(".cloudencoded", iconE);
			SmallDocIconsSmallMode.Add(".cloudencoded2", iconE);
			LargeDocIconsSmallMode.Add(".cloudencoded", iconE);
			LargeDocIconsSmallMode.Add(".cloudencoded2", iconE);
		}

		static ShellIconCache() {
			instance = new ShellIconCache();
		}

		/// <summary>
		/// Returns the icon dictionary from the current view mode.
		/// </summary>
		private Dictionary<string, Icon> GetIconDictionary(IconSize size) {
			// Any value outside the four cases returns null; GetFileIcon then throws on
			// d.ContainsKey, catches it and returns null.
			switch (size) {
				case IconSize.Thumbnails: {
					return LargeDocIconsLargeMode;
				}
				case IconSize.Tile: {
					return SmallDocIconsLargeMode;
				}
				case IconSize.Details: {
					return LargeDocIconsSmallMode;
				}
				case IconSize.SmallIcon: {
					return SmallDocIconsSmallMode;
				}
				default: {
					return null;
				}
			}
		}
		
		/// <summary>
		/// Returns the SHGetFileInfo size flag for the current view mode.
		/// </summary>
		private uint GetSizeFlags(IconSize size) {
			switch (size) {
				case IconSize.Thumbnails: {
					return SHGFI_SHELLICONSIZE;
				}
				case IconSize.Tile: {
					return SHGFI_OPENICON;
				}
				case IconSize.Details: {
					return SHGFI_LARGEICON;
				}
				case IconSize.SmallIcon: {
					return SHGFI_SMALLICON;
				}
				default: {
					return SHGFI_LARGEICON;
				}
			}
		}
		
		/// <summary>
		/// Returns the required size from the current view mode.
		/// </summary>
		public static int GetPixelSize(IconSize size) {
			// Target edge lengths are 256, 48, 32 and 16; the fallback code centres a smaller icon
			// on a square of this size.
			switch (size) {
				case IconSize.Thumbnails: {
					return 256;
				}
				case IconSize.Tile: {
					return 48;
				}
				case IconSize.Details: {
					return 32;
				}
				case IconSize.SmallIcon: {
					return 16;
				}
				default:
					return 32;
			}
		}

		/// <summary>
		/// Returns the next smaller view mode.
		/// </summary>
		private IconSize GetSmallerSize(IconSize size) {
			// SmallIcon maps to itself, but only Thumbnails and Tile reach the fallback that calls
			// this, so the recursion always ends at Details.
			switch (size) {
				case IconSize.Thumbnails: {
					return IconSize.Tile;
				}
				case IconSize.Tile: {
					return IconSize.Details;
				}
				case IconSize.Details: {
					return IconSize.SmallIcon;
				}
				case IconSize.SmallIcon: {
					return IconSize.SmallIcon;
				}
				default:
					return IconSize.SmallIcon;
			}
		}

		/// <summary>
		/// Returns the icon for the specified extension in the current view mode.
		/// </summary>
		public Icon GetFileIcon(string p_strExtension, IconSize size) {
			try {
				// The converted string is the cache key, while the unconverted argument is what
				// the shell is asked about.
				string str = ComboItemConverter.GetExtension(p_strExtension);
				Dictionary<string, Icon> d = GetIconDictionary(size);
				// A key can map to null after a failed shell lookup, so later calls return null
				// from the cache without asking the shell again.
				if (d.ContainsKey(str)) {
					return d[str];
				}
				bool b = false;
				// A trailing ".FOLDER" marks a directory: it is removed and the directory
				// attribute is used, so the shell returns a folder icon.
				if (p_strExtension.EndsWith(".FOLDER"))
				{
					p_strExtension = p_strExtension.Replace(".FOLDER", "");
					b = true;
				}
				if (p_strExtension.Contains(".DRIVE"))
				{
					// Only ".DRIVE" followed by exactly one word character at the end is removed;
					// for example "x.DRIVEC" becomes "x".
					if (Regex.IsMatch(p_strExtension, "\\.DRIVE\\w$"))
					{
						p_strExtension = Regex.Replace(p_strExtension, "(\\.DRIVE\\w)$", "");
					}
				}
				uint attributes = b ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
				ShellNative.ShellFileInfo shinfo = new ShellNative.ShellFileInfo();
				// Thumbnails and Tile go through the system image list by index; Details and
				// SmallIcon fall through to the direct icon request below.
				if (size != IconSize.SmallIcon && size != IconSize.Details) {
					if (ShellNative.SHGetFileInfo(p_strExtension, attributes, ref shinfo, (uint) Marshal.SizeOf(shinfo),
						SHGFI_SYSICONINDEX | SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES) == IntPtr.Zero)
					{
						if (!d.ContainsKey(str)) {
							d.Add(str, null);
						}
						return null;
					}

					int iicon = shinfo.iIcon;
					Guid guid = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
					ShellNative.ShellFolder imglst;
					ShellNative.SHGetImageList(
						size == IconSize.Thumbnails ? SHIL_JUMBO : SHIL_EXTRALARGE, ref guid, out imglst);
					IntPtr hIcon = IntPtr.Zero;
					imglst.GetIcon(iicon, ILD_TRANSPARENT, ref hIcon);
					int cx = 0, cy = 0;
					imglst.GetIconSize(ref cx, ref cy);
					Icon hicon = Icon.FromHandle(hIcon);
					// If no pixel lies beyond the next smaller size, the image is treated as a
					// small picture in the top-left corner. For Thumbnails the Tile icon is drawn
					// centred at offset 256/2 - 48/2 = 104, and for Tile the Details icon is drawn
					// at offset 48/2 - 32/2 = 8.
					if (!HasContentBeyond(hicon, GetPixelSize(GetSmallerSize(size)))) {
						// If the recursive call returns null, ToBitmap throws, the catch returns
						// null, and nothing is cached for this size.
						Bitmap b1 = GetFileIcon(p_strExtension, GetSmallerSize(size)).ToBitmap();
						Bitmap b2 = new Bitmap(GetPixelSize(size), GetPixelSize(size));
						using (Graphics g = Graphics.FromImage(b2)) {
							g.DrawImage(b1, b2.Width/2 - b1.Width/2, b2.Height/2 - b1.Height/2);
						}
						// White pixels in the padded bitmap become transparent.
						b2.MakeTransparent(Color.White);
						hicon = Icon.FromHandle(b2.GetHicon());
						b2.Dispose();
					}
					if (!d.ContainsKey(str)) {
						d.Add(str, hicon);
					}
					// On this path a type name is stored only when the shell returned one.
					if (!typeNames.ContainsKey(str) && shinfo.szTypeName != null) {
						typeNames.Add(str, shinfo.szTypeName);
					}
					return hicon;
				}

				// Asks for the icon handle and the type name in one call, with the size flag
				// chosen by GetSizeFlags.
				ShellNative.SHGetFileInfo(p_strExtension, attributes, ref shinfo, (uint)Marshal.SizeOf(shinfo),
					SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | GetSizeFlags(size) | SHGFI_TYPENAME);

				Icon icon = Icon.FromHandle(shinfo.hIcon);
				if (!d.ContainsKey(str))
				{
					d.Add(str, icon);
				}
				if (!typeNames.ContainsKey(str))
				{
					typeNames.Add(str, shinfo.szTypeName);
				}
				return icon;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Returns an empty string for a null key or an unknown type. On a cache miss it calls
		/// GetFileIcon in SmallIcon mode only to fill typeNames, then reads the name again.
		/// </summary>
		public string GetDisplayName(string p_strExtension) {
			string str = ComboItemConverter.GetExtension(p_strExtension);
			if(str == null) {
				return "";
			}
			if(typeNames.ContainsKey(str)) {
				return (string)typeNames[str];
			}
			else {
				GetFileIcon(str, IconSize.SmallIcon);

				if(typeNames.ContainsKey(str)) {
					return (string)typeNames[str];
				}

				return "";
			}
		}

		/// <summary>
		/// Checks if the icon has visible pixels beyond the given offset.
		/// </summary>
		private bool HasContentBeyond(Icon icon, int start) {
			// Scans from the start offset in both directions, so only the square region past start
			// on both axes is checked. Any pixel whose ARGB value is not zero counts as content.
			Bitmap b = icon.ToBitmap();
			for (int i = start; i < b.Size.Width - 1; ++i) {
				for (int j = start; j < b.Size.Height - 1; ++j) {
					if (b.GetPixel(i, j).ToArgb() != 0) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Extracts the icon of given special folder, and adds it to dictionaries.
		/// </summary>
		private void AddSpecialFolder(Environment.SpecialFolder folder, string key) {
			// Fetches the icon four times, from smallest to largest, and stores each result even
			// when it is null. The larger sizes rebuild their fallback icons by recursion rather
			// than reading these dictionaries.
			Icon ic = GetSpecialFolderIcon(folder, key, IconSize.SmallIcon);
			SmallDocIconsSmallMode.Add(key, ic);
			ic = GetSpecialFolderIcon(folder, key, IconSize.Details);
			LargeDocIconsSmallMode.Add(key, ic);
			ic = GetSpecialFolderIcon(folder, key, IconSize.Tile);
			SmallDocIconsLargeMode.Add(key, ic);
			ic = GetSpecialFolderIcon(folder, key, IconSize.Thumbnails);
			LargeDocIconsLargeMode.Add(key, ic);
		}

		/// <summary>
		/// Extracts the icons of supported special folders, and adds them to dictionaries.
		/// </summary>
		private void Init() {
			AddSpecialFolder(Environment.SpecialFolder.Personal, ".MYDOCUMENTS");
			AddSpecialFolder(Environment.SpecialFolder.MyMusic, ".MYMUSIC");
			AddSpecialFolder(Environment.SpecialFolder.MyPictures, ".MYPICTURES");
			AddSpecialFolder(Environment.SpecialFolder.MyComputer, ".MYCOMPUTER");
			// MyComputer is used again here, so ".DESKTOP" gets the same icons as ".MYCOMPUTER".
			AddSpecialFolder(Environment.SpecialFolder.MyComputer, ".DESKTOP");
			AddSpecialFolder(CSIDL_NETWORK, ".NETWORK");
		}

		/// <summary>
		/// Extracts the folder icon of the given special folder for the specified view mode.
		/// </summary>
		private Icon GetSpecialFolderIcon(Environment.SpecialFolder folder, string key, IconSize size) {
			// This method does not cache anything itself; AddSpecialFolder stores what it returns.
			Dictionary<string, Icon> dic = GetIconDictionary(size);
			ShellNative.ShellFileInfo shellFileInfo = new ShellNative.ShellFileInfo();

			try
			{
				IntPtr pidl = IntPtr.Zero;
				// Resolves the special-folder id to a PIDL; on failure the exception is caught
				// below and null is returned.
				ShellNative.ShellApiResult hresult =
					ShellNative.SHGetFolderLocation(IntPtr.Zero, (int)folder, IntPtr.Zero, 0,
						out pidl);
				if (hresult.Failed())
					throw new Exception("Special folder not found");

				if (size != IconSize.SmallIcon && size != IconSize.Details) {
					// The attribute literal equals the FILE_ATTRIBUTE_NORMAL value, and SHGFI_PIDL
					// makes the shell read the first argument as the PIDL.
					if (ShellNative.SHGetFileInfo(pidl,
						0x000000080, out shellFileInfo, (uint)Marshal.SizeOf(shellFileInfo), 
						SHGFI_SYSICONINDEX | SHGFI_TYPENAME | SHGFI_PIDL) == 0) {
						return null;
					}

					int iicon = shellFileInfo.iIcon;
					Guid guid = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
					ShellNative.ShellFolder imglst;
					ShellNative.SHGetImageList(
						size == IconSize.Thumbnails ? SHIL_JUMBO : SHIL_EXTRALARGE, ref guid, out imglst);
					IntPtr hIcon = IntPtr.Zero;
					imglst.GetIcon(iicon, ILD_TRANSPARENT, ref hIcon);
					int cx = 0, cy = 0;
					imglst.GetIconSize(ref cx, ref cy);
					Icon hicon = Icon.FromHandle(hIcon);
					// Uses the same pad-and-centre fallback as GetFileIcon, recursing on this
					// method down to the Details size.
					if (!HasContentBeyond(hicon, GetPixelSize(GetSmallerSize(size)))) {
						Bitmap b1 = GetSpecialFolderIcon(folder, key, GetSmallerSize(size)).ToBitmap();
						Bitmap b2 = new Bitmap(GetPixelSize(size), GetPixelSize(size));
						using (Graphics g = Graphics.FromImage(b2)) {
							g.DrawImage(b1, b2.Width/2 - b1.Width/2, b2.Height/2 - b1.Height/2);
						}
						b2.MakeTransparent(Color.White);
						hicon = Icon.FromHandle(b2.GetHicon());
						b2.Dispose();
					}
					if (!typeNames.ContainsKey(key) && shellFileInfo.szTypeName != null) {
						typeNames.Add(key, shellFileInfo.szTypeName);
					}
					return hicon;
				}

				// This direct request includes SHGFI_DISPLAYNAME with the size flag from
				// GetSizeFlags.
				ShellNative.SHGetFileInfo(pidl,
							0x000000080, out shellFileInfo, (uint)Marshal.SizeOf(shellFileInfo),
							SHGFI_ICON | SHGFI_DISPLAYNAME | SHGFI_PIDL | GetSizeFlags(size));
				Icon icon = Icon.FromHandle(shellFileInfo.hIcon);
				if (!typeNames.ContainsKey(key) && shellFileInfo.szTypeName != null) {
					typeNames.Add(key, shellFileInfo.szTypeName);
				}

				return icon;
			}
			catch {
				// In the failure path an empty name is recorded for the key only when the
				// structure already holds a non-null type name.
				if (!typeNames.ContainsKey(key) && shellFileInfo.szTypeName != null)
				{
					typeNames.Add(key, "");
				}
				return null;
			}
		}
	}
}
