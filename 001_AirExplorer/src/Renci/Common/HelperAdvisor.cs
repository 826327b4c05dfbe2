#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using AirExplorer.Expressions;
using AirExplorer.Listeners;

namespace Renci.Common
{
    /// <summary>
    /// Caches icons and type descriptions per file extension or special-folder key, with one icon
    /// map for each of the four thumb sizes plus one shared description table.
    /// </summary>
    internal class HelperAdvisor
    {
        private Dictionary<string, Icon> processorAdvisor = null;

        private Dictionary<string, Icon> descriptorAdvisor = null;

        private Dictionary<string, Icon> m_MapperAdvisor = null;

        private Dictionary<string, Icon> _GlobalAdvisor = null;

        /// <summary>
        /// Maps the same keys as the icon maps to a type description string, or to an empty string
        /// when a special-folder lookup fails; one table serves all sizes.
        /// </summary>
        private Hashtable _IteratorAdvisor = null;

        internal static HelperAdvisor TestAdvisableStrategy;

        /// <summary>
        /// Shared instance built eagerly, so the special-folder lookups in the constructor run once
        /// when the type is first used.
        /// </summary>
        private static HelperAdvisor _DicAdvisor = new HelperAdvisor();

        [System.Runtime.CompilerServices.SpecialName]
        public static HelperAdvisor VisitReader()
        {
            return _DicAdvisor;
        }

        public HelperAdvisor()
        {
            this.m_MapperAdvisor = new Dictionary<string, Icon>();
            this.descriptorAdvisor = new Dictionary<string, Icon>();
            this.processorAdvisor = new Dictionary<string, Icon>();
            this._GlobalAdvisor = new Dictionary<string, Icon>();
            this._IteratorAdvisor = new Hashtable();
            // Special folders are loaded before the encrypted-file entries; both use Add, so a
            // duplicate key here would throw from the constructor.
            this.ValidateReader();
            System.Drawing.Icon f11 = CloudClient.Properties.Resources.fileencript;
            // Each size gets its own Icon built from the same resource at that size's pixel
            // dimensions, e.g. 16x16 for Small and 256x256 for VeryLarge.
            this.processorAdvisor.Add(".cloudencoded2", new System.Drawing.Icon(f11, CreateReader(CloudClient.ThumbSize.Small), CreateReader(CloudClient.ThumbSize.Small)));
            this.descriptorAdvisor.Add(".cloudencoded2", new System.Drawing.Icon(f11, CreateReader(CloudClient.ThumbSize.Medium), CreateReader(CloudClient.ThumbSize.Medium)));
            this.m_MapperAdvisor.Add(".cloudencoded2", new System.Drawing.Icon(f11, CreateReader(CloudClient.ThumbSize.Large), CreateReader(CloudClient.ThumbSize.Large)));
            this._GlobalAdvisor.Add(".cloudencoded2", new System.Drawing.Icon(f11, CreateReader(CloudClient.ThumbSize.VeryLarge), CreateReader(CloudClient.ThumbSize.VeryLarge)));
        }

        /// <summary>
        /// Returns null for an unknown size, so callers that index the result would fail;
        /// VerifyReader's catch turns that into a null icon.
        /// </summary>
        private Dictionary<string, Icon> CalcReader(CloudClient.ThumbSize value)
        {
            Dictionary<string, Icon> result;
            switch (value)
            {
                case CloudClient.ThumbSize.Small:
                    result = this.processorAdvisor;
                    break;
                case CloudClient.ThumbSize.Medium:
                    result = this.descriptorAdvisor;
                    break;
                case CloudClient.ThumbSize.Large:
                    result = this.m_MapperAdvisor;
                    break;
                case CloudClient.ThumbSize.VeryLarge:
                    result = this._GlobalAdvisor;
                    break;
                default:
                    result = null;
                    break;
            }
            return result;
        }


        /// <summary>
        /// Size-selection flag OR'd into the shell lookup for the two small sizes; Medium and
        /// unknown both give 0, and Large and VeryLarge are only passed here by code that takes
        /// another path.
        /// </summary>
        private uint ReflectReader(CloudClient.ThumbSize init)
        {
            uint result;
            switch (init)
            {
                case CloudClient.ThumbSize.Small:
                    result = 1u;
                    break;
                case CloudClient.ThumbSize.Medium:
                    result = 0u;
                    break;
                case CloudClient.ThumbSize.Large:
                    result = 2u;
                    break;
                case CloudClient.ThumbSize.VeryLarge:
                    result = 4u;
                    break;
                default:
                    result = 0u;
                    break;
            }
            return result;
        }


        /// <summary>
        /// Pixel edge length for a size; unknown sizes fall back to 32, the same as Medium.
        /// </summary>
        public static int CreateReader(CloudClient.ThumbSize key)
        {
            int result;
            switch (key)
            {
                case CloudClient.ThumbSize.Small:
                    result = 16;
                    break;
                case CloudClient.ThumbSize.Medium:
                    result = 32;
                    break;
                case CloudClient.ThumbSize.Large:
                    result = 48;
                    break;
                case CloudClient.ThumbSize.VeryLarge:
                    result = 256;
                    break;
                default:
                    result = 32;
                    break;
            }
            return result;
        }

        /// <summary>
        /// One step smaller size, used as a fallback when a large image comes back mostly empty;
        /// Small maps to itself, so that chain stops there.
        /// </summary>
        private CloudClient.ThumbSize FindReader(CloudClient.ThumbSize asset)
        {
            CloudClient.ThumbSize result;
            switch (asset)
            {
                case CloudClient.ThumbSize.Small:
                    result = CloudClient.ThumbSize.Small;
                    break;
                case CloudClient.ThumbSize.Medium:
                    result = CloudClient.ThumbSize.Small;
                    break;
                case CloudClient.ThumbSize.Large:
                    result = CloudClient.ThumbSize.Medium;
                    break;
                case CloudClient.ThumbSize.VeryLarge:
                    result = CloudClient.ThumbSize.Large;
                    break;
                default:
                    result = CloudClient.ThumbSize.Small;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the cached or newly fetched icon for a name at size b, or null on any failure.
        /// The cache key is the value from RestartStub, not the raw name.
        /// </summary>
        public System.Drawing.Icon VerifyReader(string i, CloudClient.ThumbSize b)
        {
            System.Drawing.Icon result;
            try
            {
                bool flag = false;
                string name = i;
                string text = FacadeIdentifier.RestartStub(i);
                // The link marker is tested on the key but removed only from the name sent to the
                // shell, so links keep their own cache entry while the overlay flag asks for the
                // link look.
                bool flag2 = text.EndsWith("AIREXPLORERLINK");
                if (flag2)
                {
                    flag = true;
                    i = i.Replace("AIREXPLORERLINK", "");
                }
                Dictionary<string, System.Drawing.Icon> dictionary = this.CalcReader(b);
                // A cached null also counts as a hit, so a failed large-size lookup is never tried
                // again for that key.
                bool flag3 = dictionary.ContainsKey(text);
                if (flag3)
                {
                    result = dictionary[text];
                }
                else
                {
                    bool flag4 = false;
                    bool flag5 = i.EndsWith(".FOLDER");
                    if (flag5)
                    {
                        i = i.Replace(".FOLDER", "");
                        flag4 = true;
                    }
                    // Strips a trailing ".DRIVE" plus one word character so the shell sees the
                    // remaining name; the cache key stays as it was.
                    bool flag6 = i.Contains(".DRIVE") && Regex.IsMatch(i, "\\.DRIVE\\w$");
                    if (flag6)
                    {
                        i = Regex.Replace(i, "(\\.DRIVE\\w)$", "");
                    }
                    // Selects the folder or the normal-file attribute value that goes with the
                    // lookup; a ".FOLDER" suffix switches it to the folder value.
                    uint num = (uint)(flag4 ? 16 : 128);
                    StatusBaseExpression.DescriptorHelper descriptorHelper = default(StatusBaseExpression.DescriptorHelper);
                    // Large and VeryLarge come from a system image list because the direct lookup
                    // only serves the two small sizes.
                    bool flag7 = b != CloudClient.ThumbSize.Small && b != CloudClient.ThumbSize.Medium;
                    if (flag7)
                    {
                        IntPtr intPtr = StatusBaseExpression.RunStub(i, num, ref descriptorHelper, (uint)global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(StatusBaseExpression.DescriptorHelper)), 17424u | (flag ? 32768U : 0U));
                        bool flag8 = intPtr != IntPtr.Zero;
                        if (flag8)
                        {
                            int globalHelper = descriptorHelper.m_GlobalHelper;
                            Guid zero = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
                            StatusBaseExpression.FactoryProcessor injectFilter;
                            // Inside this branch VeryLarge uses list selector 4 and Large uses 2.
                            StatusBaseExpression.InsertFilter((b == CloudClient.ThumbSize.VeryLarge) ? 4 : 2, ref zero, out injectFilter);
                            IntPtr implementationHelper = IntPtr.Zero;
                            injectFilter.CheckBatchProxy(globalHelper, 1, ref implementationHelper);
                            int num2 = 0;
                            int num3 = 0;
                            injectFilter.CollectBatchProxy(ref num2, ref num3);
                            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(implementationHelper);
                            // If the large image has nothing opaque beyond the smaller size's
                            // area, the one-size-smaller icon is centered on a canvas instead. For
                            // VeryLarge this is the 48px icon centered at offset 104 on a 256px
                            // canvas.
                            bool flag9 = !this.DisableReader(icon, Renci.Common.HelperAdvisor.CreateReader(this.FindReader(b)));
                            if (flag9)
                            {
                                // Recursion goes down one size at a time and ends at Medium or
                                // Small, which do not recurse.
                                System.Drawing.Bitmap bitmap = this.VerifyReader(name, this.FindReader(b)).ToBitmap();
                                System.Drawing.Bitmap bitmap2 = new System.Drawing.Bitmap(Renci.Common.HelperAdvisor.CreateReader(b), Renci.Common.HelperAdvisor.CreateReader(b));
                                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap2))
                                {
                                    graphics.DrawImage(bitmap, bitmap2.Width / 2 - bitmap.Width / 2, bitmap2.Height / 2 - bitmap.Height / 2);
                                }
                                // White counts as transparent, so any pure white pixels in the
                                // centered icon also become see-through.
                                bitmap2.MakeTransparent(System.Drawing.Color.White);
                                icon = System.Drawing.Icon.FromHandle(bitmap2.GetHicon());
                                bitmap2.Dispose();
                            }
                            // Checked again before Add, because the recursive call above may
                            // already have added this key.
                            bool flag10 = !dictionary.ContainsKey(text);
                            if (flag10)
                            {
                                dictionary.Add(text, icon);
                            }
                            bool flag11 = !this._IteratorAdvisor.ContainsKey(text) && descriptorHelper.prototypeHelper != null;
                            if (flag11)
                            {
                                this._IteratorAdvisor.Add(text, descriptorHelper.prototypeHelper);
                            }
                            result = icon;
                        }
                        else
                        {
                            bool flag12 = !dictionary.ContainsKey(text);
                            if (flag12)
                            {
                                // The failure is cached as null, so later calls return null
                                // without asking the shell again.
                                dictionary.Add(text, null);
                            }
                            result = null;
                        }
                    }
                    else
                    {
                        // Small and Medium read the icon handle straight from the returned
                        // structure; a failed call is not checked, so that handle may be zero.
                        IntPtr intPtr2 = StatusBaseExpression.RunStub(i, num, ref descriptorHelper, (uint)global::System.Runtime.InteropServices.Marshal.SizeOf(descriptorHelper), 272u | this.ReflectReader(b) | 1024u | (flag ? 32768U : 0U));
                        System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(descriptorHelper.m_MapperHelper);
                        bool flag13 = !dictionary.ContainsKey(text);
                        if (flag13)
                        {
                            dictionary.Add(text, icon);
                        }
                        bool flag14 = !this._IteratorAdvisor.ContainsKey(text);
                        if (flag14)
                        {
                            this._IteratorAdvisor.Add(text, descriptorHelper.prototypeHelper);
                        }
                        result = icon;
                    }
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns the type description for a name, filling the cache through a Small icon lookup
        /// on a miss, and an empty string when none can be found.
        /// </summary>
        public string DestroyReader(string v)
        {
            string text = FacadeIdentifier.RestartStub(v);
            bool flag = text != null;
            string result;
            if (flag)
            {
                bool flag2 = this._IteratorAdvisor.ContainsKey(text);
                if (flag2)
                {
                    result = (string)this._IteratorAdvisor[text];
                }
                else
                {
                    // The key is passed as the name here, and VerifyReader applies RestartStub to
                    // it again.
                    this.VerifyReader(text, CloudClient.ThumbSize.Small);
                    bool flag3 = this._IteratorAdvisor.ContainsKey(text);
                    if (flag3)
                    {
                        result = (string)this._IteratorAdvisor[text];
                    }
                    else
                    {
                        result = "";
                    }
                }
            }
            else
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// True when any non-transparent pixel lies in the square from max_reg up to one short of
        /// the bitmap edge, meaning the image uses more than the smaller size's area.
        /// </summary>
        private bool DisableReader(System.Drawing.Icon asset, int max_reg)
        {
            System.Drawing.Bitmap bitmap = asset.ToBitmap();
            bool result;
            for (int i = max_reg; i < bitmap.Width - 1; i++)
            {
                for (int j = max_reg; j < bitmap.Height - 1; j++)
                {
                    bool flag = bitmap.GetPixel(i, j).ToArgb() != 0;
                    if (flag)
                    {
                        result = true;
                        return result;
                    }
                }
            }
            result = false;
            return result;
        }

        /// <summary>
        /// Fills all four size maps for one special-folder key; a failed size stores null under
        /// that key.
        /// </summary>
        private void SetReader(Environment.SpecialFolder config, string cfg)
        {
            System.Drawing.Icon icon = this.CustomizeReader(config, cfg, CloudClient.ThumbSize.Small);
            this.processorAdvisor.Add(cfg, icon);
            icon = this.CustomizeReader(config, cfg, CloudClient.ThumbSize.Medium);
            this.descriptorAdvisor.Add(cfg, icon);
            icon = this.CustomizeReader(config, cfg, CloudClient.ThumbSize.Large);
            this.m_MapperAdvisor.Add(cfg, icon);
            icon = this.CustomizeReader(config, cfg, CloudClient.ThumbSize.VeryLarge);
            this._GlobalAdvisor.Add(cfg, icon);
        }

        private void ValidateReader()
        {
            this.SetReader(System.Environment.SpecialFolder.Personal, ".MYDOCUMENTS");
            this.SetReader(System.Environment.SpecialFolder.MyMusic, ".MYMUSIC");
            this.SetReader(System.Environment.SpecialFolder.MyPictures, ".MYPICTURES");
            this.SetReader(System.Environment.SpecialFolder.MyComputer, ".MYCOMPUTER");
            this.SetReader(System.Environment.SpecialFolder.MyComputer, ".DESKTOP");
            // Folder ids are cast from integers; id 99 is handled as a special marker in
            // CustomizeReader, not as a real folder id.
            this.SetReader((System.Environment.SpecialFolder)18, ".NETWORK");
            // The downloads entry is only added from OS major version 6 onward.
            bool flag = System.Environment.OSVersion.Version.Major >= 6;
            if (flag)
            {
                System.Environment.SpecialFolder config = (System.Environment.SpecialFolder)99;
                this.SetReader(config, ".DOWNLOADS");
            }
        }

        /// <summary>
        /// Fetches a special-folder icon at one size. Id 99 is looked up through LoginFilter by
        /// path; other ids go through a folder item reference.
        /// </summary>
        private System.Drawing.Icon CustomizeReader(Environment.SpecialFolder spec, string pol, CloudClient.ThumbSize pool)
        {
            Dictionary<string, System.Drawing.Icon> dictionary = this.CalcReader(pool);
            StatusBaseExpression.DescriptorHelper descriptorHelper = default(StatusBaseExpression.DescriptorHelper);
            System.Drawing.Icon result;
            try
            {
                IntPtr intPtr = IntPtr.Zero;
                bool flag = spec != (System.Environment.SpecialFolder)99;
                if (flag)
                {
                    StatusBaseExpression.InvocationUtilsInstance continuationUtilsInstance = StatusBaseExpression.RateFilter(IntPtr.Zero, (int)spec, IntPtr.Zero, 0, out intPtr);
                    bool flag2 = continuationUtilsInstance.ResolveInfo();
                    if (flag2)
                    {
                        // Any failed folder lookup goes to the catch below and yields a null icon
                        // for this size.
                        throw new Exception("Special folder not found");
                    }
                }
                bool flag3 = pool != CloudClient.ThumbSize.Small && pool != CloudClient.ThumbSize.Medium;
                if (flag3)
                {
                    bool flag4 = spec == (System.Environment.SpecialFolder)99;
                    if (flag4)
                    {
                        StatusBaseExpression.RunStub(StatusBaseExpression.LoginFilter(), 128u, ref descriptorHelper, (uint)global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(StatusBaseExpression.DescriptorHelper)), 17408u);
                    }
                    else
                    {
                        bool flag5 = StatusBaseExpression.WriteStub(intPtr, 128u, out descriptorHelper, (uint)global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(StatusBaseExpression.DescriptorHelper)), 17416u) == 0;
                        if (flag5)
                        {
                            // A failed lookup goes to the catch below and yields a null icon
                            // for this size.
                            throw new Exception("Special folder not found");
                        }
                    }
                    int globalHelper = descriptorHelper.m_GlobalHelper;
                    Guid zero = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
                    StatusBaseExpression.FactoryProcessor injectFilter;
                    StatusBaseExpression.InsertFilter((int)((pool == CloudClient.ThumbSize.VeryLarge) ? 4 : 2), ref zero, out injectFilter);
                    IntPtr implementationHelper = IntPtr.Zero;
                    injectFilter.CheckBatchProxy(globalHelper, 1, ref implementationHelper);
                    int num = 0;
                    int num2 = 0;
                    injectFilter.CollectBatchProxy(ref num, ref num2);
                    System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(implementationHelper);
                    bool flag6 = !this.DisableReader(icon, Renci.Common.HelperAdvisor.CreateReader(this.FindReader(pool)));
                    if (flag6)
                    {
                        // Recursion as in VerifyReader; the smaller size is fetched again here,
                        // not read from the cache.
                        System.Drawing.Bitmap bitmap = this.CustomizeReader(spec, pol, this.FindReader(pool)).ToBitmap();
                        System.Drawing.Bitmap bitmap2 = new System.Drawing.Bitmap(Renci.Common.HelperAdvisor.CreateReader(pool), Renci.Common.HelperAdvisor.CreateReader(pool));
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap2))
                        {
                            graphics.DrawImage(bitmap, bitmap2.Width / 2 - bitmap.Width / 2, bitmap2.Height / 2 - bitmap.Height / 2);
                        }
                        bitmap2.MakeTransparent(System.Drawing.Color.White);
                        icon = System.Drawing.Icon.FromHandle(bitmap2.GetHicon());
                        bitmap2.Dispose();
                    }
                    bool flag7 = !this._IteratorAdvisor.ContainsKey(pol) && descriptorHelper.prototypeHelper != null;
                    if (flag7)
                    {
                        this._IteratorAdvisor.Add(pol, descriptorHelper.prototypeHelper);
                    }
                    result = icon;
                }
                else
                {
                    bool flag8 = spec == (System.Environment.SpecialFolder)99;
                    if (flag8)
                    {
                        StatusBaseExpression.RunStub(StatusBaseExpression.LoginFilter(), 128u, ref descriptorHelper, (uint)global::System.Runtime.InteropServices.Marshal.SizeOf(descriptorHelper), 768u | this.ReflectReader(pool));
                    }
                    else
                    {
                        StatusBaseExpression.WriteStub(intPtr, 128u, out descriptorHelper, (uint)global::System.Runtime.InteropServices.Marshal.SizeOf(descriptorHelper), 776u | this.ReflectReader(pool));
                    }
                    System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(descriptorHelper.m_MapperHelper);
                    bool flag9 = !this._IteratorAdvisor.ContainsKey(pol) && descriptorHelper.prototypeHelper != null;
                    if (flag9)
                    {
                        this._IteratorAdvisor.Add(pol, descriptorHelper.prototypeHelper);
                    }
                    result = icon;
                }
            }
            catch
            {
                // Records an empty description only when the structure already holds a
                // description, so a later lookup does not try to read it again.
                bool flag10 = !this._IteratorAdvisor.ContainsKey(pol) && descriptorHelper.prototypeHelper != null;
                if (flag10)
                {
                    this._IteratorAdvisor.Add(pol, "");
                }
                result = null;
            }
            return result;
        }

        internal static bool RemoveAdvisableStrategy()
        {
            return HelperAdvisor.TestAdvisableStrategy == null;
        }
    }
}
