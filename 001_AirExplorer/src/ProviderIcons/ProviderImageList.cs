using CloudClient.Export;
using System.Collections;
using System.Windows.Forms;
using wyd4KWCyuGfI6ZToRXb;
using x6jxB56y3m5NOeCubAq;
using  JaK8HICNH0bYqoDO6Tr;
using zJ9tvlCqe0A7A6sDJ8m;

namespace ProviderIcons
{
    /// <summary>
    /// Shared image list of provider icons, with a name-to-index map so that each provider's icon
    /// is loaded only once.
    /// </summary>
    class ProviderImageList
    {
        Hashtable iconIndexes;
        static ProviderImageList instance;

        public ImageList FLLyRlMj51;

        public static ProviderImageList QiYyLfntaH()
        {
            return instance;
        }

        static ProviderImageList()
        {
            instance = new ProviderImageList();
        }

        public ProviderImageList()
        {
            FLLyRlMj51 = new ImageList();
            iconIndexes = new Hashtable();

            FLLyRlMj51.ColorDepth = ColorDepth.Depth32Bit;
            // Indexes 0 and 1 are fixed and reserved for the "+" and "local" keys, in this order.
            FLLyRlMj51.Images.Add(FolderIconProvider.aYyKsN1oYu("plus16x16.png", 16));
            iconIndexes.Add("+", 0);
            FLLyRlMj51.Images.Add(ShellIconProvider.HfNgmlaOso().QWdgyuNMfe(".MYCOMPUTER", IconSize.small).ToBitmap());
            iconIndexes.Add("local", 1);
        }
        /// <summary>
        /// Returns the image index for a provider, adding its icon on first use, or -1 when no
        /// plugin has that name. Nothing is cached for an unknown name, so it is looked up again on
        /// every call.
        /// </summary>
        public int xT9yZWphup(string providerName)
        {
            if (!iconIndexes.ContainsKey(providerName))
            {
                var provider = ApplicationHost.UsqCCehuHN().Plugins.oBmezPSoBb(providerName);
                if (provider != null)
                {
                    FLLyRlMj51.Images.Add(FolderIconProvider.zxLKWOAreZ(provider, 16));
                    // The new image is last, so its index is Count - 1.
                    iconIndexes.Add(providerName, FLLyRlMj51.Images.Count - 1);

                    return FLLyRlMj51.Images.Count - 1;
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
