/*
 * Holds one shared 32-bit ImageList of provider icons and maps each provider name to its index in
 * that list. Index 0 holds a plus icon and index 1 the local computer icon. IndexOf adds a
 * provider's Icon16x16 the first time its name is asked for and returns the cached index after
 * that.
 */
using CloudClient.Export;
using System.Collections;
using System.Windows.Forms;
using AirExplorer.Core;

namespace ProviderIcons
{
    class ProviderImageList
    {
        Hashtable iconIndexes;
        static ProviderImageList instance;

        public ImageList ImageList;

        public static ProviderImageList GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The static constructor creates the single instance that GetInstance returns.
        /// </summary>
        static ProviderImageList()
        {
            instance = new ProviderImageList();
        }

        public ProviderImageList()
        {
            ImageList = new ImageList();
            iconIndexes = new Hashtable();

            ImageList.ColorDepth = ColorDepth.Depth32Bit;
            ImageList.Images.Add(ImageLoader.LoadIcon("plus16x16.png", 16, null, null));
            iconIndexes.Add("+", 0);
            ImageList.Images.Add(IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Small).ToBitmap());
            iconIndexes.Add("local", 1);
        }
        /// <summary>
        /// Returns -1 when the plugins cannot create the named provider. The miss is not cached, so
        /// a later call tries again.
        /// </summary>
        public int IndexOf(string providerName)
        {
            if (!iconIndexes.ContainsKey(providerName))
            {
                var provider = Kernel.Instance.Plugins.CreateProvider(providerName);
                if (provider != null)
                {
                    ImageList.Images.Add(provider.Icon16x16);
                    // Add appends the icon, so its index is Count - 1. For example, the first
                    // provider added after the two built-in icons gets index 2.
                    iconIndexes.Add(providerName, ImageList.Images.Count - 1);

                    return ImageList.Images.Count - 1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return (int)iconIndexes[providerName];
            }
        }
    }
}
