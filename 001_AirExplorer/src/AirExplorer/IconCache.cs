using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Collections;
using System.Security.Principal;

namespace AirExplorer {
  /// <summary>
  /// Holds shell icons in four per-size dictionaries keyed by PathHelper.GetTypeKey, plus the shell
  /// type name per key, and shares one instance through Instance.
  /// </summary>
  class IconCache  {
    /// <summary>
    /// Win32 attribute values passed with SHGFI_USEFILEATTRIBUTES, so the shell answers from the
    /// name and attribute without touching the path on disk.
    /// </summary>
    private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
    private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
    private const uint SHGFI_LARGEICON = 0x0;
    private const uint SHGFI_SMALLICON = 0x1;
    private const uint SHGFI_OPENICON = 0x2;
    private const uint SHGFI_SHELLICONSIZE = 0x4;
    private const uint SHGFI_PIDL = 0x8;
    private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    private const uint SHGFI_ICON = 0x100;
    private const uint SHGFI_DISPLAYNAME = 0x200;
    private const uint SHGFI_TYPENAME = 0x400;
    private const uint SHGFI_SYSICONINDEX = 0x4000;
    /// <summary>
    /// Image list indexes for SHGetImageList, used for the two sizes that SHGetFileInfo cannot
    /// return directly.
    /// </summary>
    private const int SHIL_EXTRALARGE = 2;
    private const int SHIL_JUMBO = 4;
    private const int ILD_TRANSPARENT = 1;

    /// <summary>
    /// A null value records a failed lookup, so that key is answered with null from then on instead
    /// of asking the shell again.
    /// </summary>
    Dictionary<String,Icon> smallIcons;
    Dictionary<String,Icon> largeIcons;
    Dictionary<String,Icon> extraLargeIcons;
    Dictionary<String,Icon> jumboIcons;
    /// <summary>
    /// Maps a type key to its shell type name; it is filled only as a side effect of GetIcon and
    /// GetSpecialFolderIcon.
    /// </summary>
    private Hashtable typeNames;
    /// <summary>
    /// Created during static initialization, so the special-folder shell calls in the constructor
    /// run once, before first use.
    /// </summary>
    private static IconCache instance = new IconCache ();

    public static IconCache Instance {
      get {
        return IconCache.instance;
      }
    }

    public IconCache () {
      this.extraLargeIcons = new Dictionary<String,Icon>();
      this.largeIcons = new Dictionary<String,Icon>();
      this.smallIcons = new Dictionary<String,Icon>();
      this.jumboIcons = new Dictionary<String,Icon>();
      this.typeNames = new Hashtable ();
      // Must run while the dictionaries are still empty, because LoadSpecialFolder uses Add, which
      // throws on a duplicate key.
      this.LoadSpecialFolders ();
    }

    /// <summary>
    /// Returns null for an unknown size; GetIcon then throws on cache.ContainsKey, and its catch
    /// turns that into a null result.
    /// </summary>
    private Dictionary<String, Icon> GetCache(IconSize size){
      switch (size) {
        case IconSize.Jumbo:
          return this.jumboIcons;
        case IconSize.ExtraLarge:
          return this.extraLargeIcons;
        case IconSize.Large:
          return this.largeIcons;
        case IconSize.Small:
          return this.smallIcons;
        default:
          return null;
      }
    }

    /// <summary>
    /// Only Small and Large reach this flag, because the other sizes are taken from image lists
    /// instead.
    /// </summary>
    private uint GetSizeFlag(IconSize size){
      switch (size) {
        case IconSize.Jumbo:
          return SHGFI_SHELLICONSIZE;
        case IconSize.ExtraLarge:
          return SHGFI_OPENICON;
        case IconSize.Large:
          return SHGFI_LARGEICON;
        case IconSize.Small:
          return SHGFI_SMALLICON;
        default:
          return (uint)0;
      }
    }

    /// <summary>
    /// Gives the edge length used for composed bitmaps and as the HasPixelsBeyond start offset;
    /// unknown sizes fall back to 32.
    /// </summary>
    public static int GetPixelSize(IconSize size){
      switch (size) {
        case IconSize.Jumbo:
          return 256;
        case IconSize.ExtraLarge:
          return 48;
        case IconSize.Large:
          return 32;
        case IconSize.Small:
          return 16;
        default:
          return 32;
      }
    }

    /// <summary>
    /// Steps down Jumbo, ExtraLarge, Large, Small; Small maps to itself, so the chain bottoms out.
    /// </summary>
    private IconSize GetNextSmaller(IconSize size){
      switch (size) {
        case IconSize.Jumbo:
          return (IconSize.ExtraLarge);
        case IconSize.ExtraLarge:
          return (IconSize.Large);
        case IconSize.Large:
          return (IconSize.Small);
        case IconSize.Small:
          return (IconSize.Small);
        default:
          return (IconSize.Small);
      }
    }

    /// <summary>
    /// On a cache miss this strips the pseudo-suffixes and asks the shell; any exception returns
    /// null without caching it.
    /// </summary>
    public Icon GetIcon(String name, IconSize size){
      try {
        String key = PathHelper.GetTypeKey (name);
        Dictionary <String,Icon> cache = GetCache(size);
        if (cache.ContainsKey (key)) {
          return cache [key];
        }
        bool isFolder = false;
        // A trailing ".FOLDER" marks a directory and is queried with the directory attribute, so
        // "x.FOLDER" becomes "x".
        if (name.EndsWith(".FOLDER")) {
          name=name.Replace(".FOLDER", "");
          isFolder = true;
        }
        // Drops ".DRIVE" plus one word character at the end, so "name.DRIVEC" becomes "name".
        if (name.Contains(".DRIVE") && System.Text.RegularExpressions.Regex.IsMatch(name, "\\.DRIVE\\w$")) {
          name=System.Text.RegularExpressions.Regex.Replace(name, @"(\.DRIVE\w)$", "");
        }
        uint attributes = (isFolder ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL);
        NativeMethods.SHFILEINFO info = new NativeMethods.SHFILEINFO();
        // ExtraLarge and Jumbo icons come from the system image list, using the index that
        // SHGetFileInfo reports.
        if ((size!=IconSize.Small)&&(size!=IconSize.Large)) {
          IntPtr result = NativeMethods.SHGetFileInfo(name, attributes, ref info, (uint)Marshal.SizeOf(typeof(NativeMethods.SHFILEINFO)), SHGFI_SYSICONINDEX | SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES);
          if (result == IntPtr.Zero) {
            if (!cache.ContainsKey (key)) {
              cache.Add (key, null);
            }
            return null;
          }
          int iconIndex = info.iIcon;
          // Interface ID of the image list that SHGetImageList is asked to return.
          Guid iidImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
          int imageListSize = (size == IconSize.Jumbo ? SHIL_JUMBO : SHIL_EXTRALARGE);
          NativeMethods.IImageList imageList;
          NativeMethods.SHGetImageList(imageListSize, ref iidImageList, out imageList);
          IntPtr hIcon = IntPtr.Zero;
          imageList.GetIcon(iconIndex, ILD_TRANSPARENT, ref hIcon);
          int width = 0;
          int height = 0;
          imageList.GetIconSize(ref width, ref height);
          Icon icon;
          icon = Icon.FromHandle (hIcon);
          // If nothing is drawn at or beyond the next smaller size, the smaller icon is centred on
          // a blank canvas. For example, a Jumbo icon with no pixels past 48 gets the 48px icon
          // drawn at offset 256/2-48/2=104. The recursive GetIcon also caches that smaller size.
          if (!HasPixelsBeyond(icon, GetPixelSize(GetNextSmaller(size)))) {
            Icon smallerIcon=GetIcon(name,GetNextSmaller(size));
            Bitmap smallerBitmap= smallerIcon.ToBitmap ();
            Bitmap composed=new Bitmap (GetPixelSize(size),GetPixelSize(size));
            using (Graphics g = Graphics.FromImage(composed)) {
                g.DrawImage(smallerBitmap,composed.Width/2-smallerBitmap.Width/2,composed.Height/2-smallerBitmap.Height/2);
            }
            // Turns every white pixel, including the blank canvas border, transparent.
            composed.MakeTransparent (Color.White);
            IntPtr hComposed=composed.GetHicon ();
            icon = Icon.FromHandle (hComposed);
            // The bitmap can be disposed because the icon wraps the separate handle made by
            // GetHicon.
            composed.Dispose ();
          }

          // Guards Add, which would throw if the key were already present.
          if (!cache.ContainsKey (key)) {
            cache.Add (key,icon);
          }
          if (!this.typeNames.ContainsKey (key)&&info.szTypeName!=null)
            {
              this.typeNames.Add (key,info.szTypeName);
            }
            return icon;
        }
        // For Small and Large the shell returns an icon handle directly in hIcon.
        NativeMethods.SHGetFileInfo(name, attributes, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES|this.GetSizeFlag(size)|SHGFI_TYPENAME);
          Icon shellIcon = Icon.FromHandle(info.hIcon);

          if (!cache.ContainsKey(key))
          {
              cache.Add(key, shellIcon);
          }
          // Unlike the image list path, this stores the type name even when it is null.
          if (!this.typeNames.ContainsKey(key))
          {
            this.typeNames.Add(key, info.szTypeName);
          }
          return shellIcon;
      }
      catch(Exception){
        return null;
      }
    }

    /// <summary>
    /// Returns "" for a null key or when no name can be found; on a miss it fills typeNames through
    /// a Small GetIcon call.
    /// </summary>
    public String GetTypeName (String name) {
      String key = PathHelper.GetTypeKey (name);
      if (key==null) {
        return "";
      }
      if (this.typeNames.ContainsKey (key)) {
        return (String)this.typeNames [key];
      }
      // Passes the key rather than the original name, so the shell is queried with the type key
      // itself.
      GetIcon(key,IconSize.Small);
      if (this.typeNames.ContainsKey (key)) {
        return (String)this.typeNames [key];
      }
      return "";
    }

    /// <summary>
    /// Scans the square from offset up to width-2 and height-2 for any pixel whose ARGB is
    /// non-zero. For example, offset 48 on a 256 icon scans 48..254. Transparent black counts as
    /// empty.
    /// </summary>
    private bool HasPixelsBeyond(Icon icon, int offset) {
      Bitmap bitmap = icon.ToBitmap ();
      for (var x = offset; x < bitmap.Size.Width - 1; x++) {
        for (var y = offset; y < bitmap.Size.Height - 1; y++) {
          if (bitmap.GetPixel(x, y).ToArgb()!=0) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Stores the icon for all four sizes under one key, including null when a lookup fails.
    /// </summary>
    private void LoadSpecialFolder(Environment.SpecialFolder folder,String key) {
      Icon icon = this.GetSpecialFolderIcon(folder,key,IconSize.Small);
      this.smallIcons.Add (key, icon);
      icon = this.GetSpecialFolderIcon(folder,key,IconSize.Large);
      this.largeIcons.Add (key, icon);
      icon = this.GetSpecialFolderIcon(folder,key,IconSize.ExtraLarge);
      this.extraLargeIcons.Add (key, icon);
      icon = this.GetSpecialFolderIcon(folder,key,IconSize.Jumbo);
      this.jumboIcons.Add (key, icon);
    }

    private void LoadSpecialFolders () {
      this.LoadSpecialFolder(Environment.SpecialFolder.Personal, ".MYDOCUMENTS");
      this.LoadSpecialFolder(Environment.SpecialFolder.MyMusic, ".MYMUSIC");
      this.LoadSpecialFolder(Environment.SpecialFolder.MyPictures, ".MYPICTURES");
      this.LoadSpecialFolder(Environment.SpecialFolder.MyComputer, ".MYCOMPUTER");
      this.LoadSpecialFolder(Environment.SpecialFolder.MyComputer, ".DESKTOP");
    }

    /// <summary>
    /// Resolves the folder to a PIDL and follows the same two paths as GetIcon, but with
    /// SHGFI_PIDL; it never writes to the icon caches, since the caller stores the results.
    /// </summary>
    private Icon GetSpecialFolderIcon(Environment.SpecialFolder folder, String key,IconSize size) {
      Dictionary <String,Icon>  cache = this.GetCache(size);
      NativeMethods.SHFILEINFO info = new NativeMethods.SHFILEINFO();
      try {
        IntPtr   pidl = IntPtr.Zero;
        // A failed HRESULT becomes an exception, which the catch below turns into a null icon.
        NativeMethods.HResult result = NativeMethods.SHGetFolderLocation(IntPtr.Zero,(int)folder,IntPtr.Zero,0,out pidl);
        if (result.Failed()) {
            throw (new Exception("Special folder not found"));
        }
        if ((size!=IconSize.Small)&&(size!=IconSize.Large)) {
            int found = NativeMethods.SHGetFileInfo(pidl, FILE_ATTRIBUTE_NORMAL, out info, (uint)Marshal.SizeOf(typeof(NativeMethods.SHFILEINFO)), SHGFI_SYSICONINDEX | SHGFI_TYPENAME | SHGFI_PIDL);
            if (found == 0) {
                return null;
            }
            int iconIndex = info.iIcon;
            Guid iidImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
            int imageListSize = (size == IconSize.Jumbo ? SHIL_JUMBO : SHIL_EXTRALARGE);
            NativeMethods.IImageList imageList;
            NativeMethods.SHGetImageList(imageListSize, ref iidImageList, out imageList);
            IntPtr hIcon = IntPtr.Zero;
            imageList.GetIcon(iconIndex, ILD_TRANSPARENT, ref hIcon);
            int width = 0;
            int height = 0;
            imageList.GetIconSize(ref width, ref height);
            Icon icon;
            icon = Icon.FromHandle(hIcon);
            // Same centring as in GetIcon, but the recursion fetches the smaller size again
            // without caching it.
            if (!HasPixelsBeyond(icon, GetPixelSize(GetNextSmaller(size))))
            {
              Icon smallerIcon = GetSpecialFolderIcon(folder, key, GetNextSmaller(size));
              Bitmap smallerBitmap = smallerIcon.ToBitmap();
              Bitmap composed = new Bitmap(GetPixelSize(size), GetPixelSize(size));
              using (Graphics gr = Graphics.FromImage(composed))
              {
                gr.DrawImage(smallerBitmap, composed.Width / 2 - smallerBitmap.Width / 2, composed.Height / 2 - smallerBitmap.Height / 2);
              }
              composed.MakeTransparent(Color.White);
              IntPtr hComposed = composed.GetHicon();
              icon = Icon.FromHandle(hComposed);
              composed.Dispose();
            }

            if (!this.typeNames.ContainsKey(key) && info.szTypeName != null)
            {
              this.typeNames.Add(key, info.szTypeName);
            }
            return icon;
        }
        NativeMethods.SHGetFileInfo(pidl, FILE_ATTRIBUTE_NORMAL, out info, (uint)Marshal.SizeOf(typeof(NativeMethods.SHFILEINFO)), SHGFI_ICON | SHGFI_DISPLAYNAME | SHGFI_PIDL | this.GetSizeFlag(size));
        Icon shellIcon = Icon.FromHandle(info.hIcon);
        if (!this.typeNames.ContainsKey(key)&&info.szTypeName!=null)
        {
            this.typeNames.Add(key, info.szTypeName);
        }
        return shellIcon;
      }
      catch (Exception) {
        // Stores an empty type name so that later lookups find the key and return it.
        if (!this.typeNames.ContainsKey(key)&&info.szTypeName!=null) {
            this.typeNames.Add(key, "");
        }
        return null;
      }
    }
  }
}
