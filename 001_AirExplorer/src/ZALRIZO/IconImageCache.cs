/*
 * Builds and caches the images shown for files and folders in one shared ImageList, and hands out
 * positions in that list as icon indexes. GetIconIndex looks up plain icons per extension and
 * stores each one once, and it remembers -1 when no icon comes back. For picture and video files,
 * GetItemIconIndex returns the extension icon first and queues the item. A BackgroundWorker then
 * loads shell thumbnails one at a time, records their indexes per item and raises ThumbnailLoaded.
 * Every index is a position in IconList, so Reset clears the images and both index maps together,
 * and the worker takes the instance lock around the list and the queue.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZALRIZO
{
    internal class IconImageCache : IDisposable
    {
        private string currentFolder;
        /// <summary>
        /// Per item, the IconList position of its loaded thumbnail, or -1 when loading failed; only
        /// the worker fills it.
        /// </summary>
        private Dictionary<DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA.ALGAKHELMKFCFGEOACAIJBHPPCKBPGOMPAFP, int> itemIconIndexes = new Dictionary<DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA.ALGAKHELMKFCFGEOACAIJBHPPCKBPGOMPAFP, int>();
        /// <summary>
        /// Per extension key, the IconList position of its shell icon, or -1 when none was
        /// returned, so each key is fetched once until Reset.
        /// </summary>
        private Dictionary<string, int> extensionIconIndexes = new Dictionary<string, int>();
        /// <summary>
        /// Items waiting for a thumbnail; the worker reads the first entry and removes it only when
        /// done, so an item being loaded still counts as pending.
        /// </summary>
        private List<DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA.ALGAKHELMKFCFGEOACAIJBHPPCKBPGOMPAFP> pendingThumbnails = new List<DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA.ALGAKHELMKFCFGEOACAIJBHPPCKBPGOMPAFP>();
        private MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI iconSize = 0;
        /// <summary>
        /// Non-null only while a worker run is active; the completed handler and Dispose set it
        /// back to null so the next request starts a new run.
        /// </summary>
        private BackgroundWorker thumbnailWorker;
        public ImageList IconList = null;
        /// <summary>
        /// Raised on the worker thread, inside the instance lock, with the item and the IconList
        /// position of its new thumbnail.
        /// </summary>
        public event CDFHBGLJKLOGNJEHKKLAOFDBOBDDPOIEFABE ThumbnailLoaded = null;

        public IconImageCache(MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI size)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
            this.iconSize = size;
            this.IconList = new ImageList();
            this.IconList.ColorDepth = ColorDepth.Depth32Bit;
            // Both image dimensions take the pixel count derived from the size, and every image
            // added later is held at that size.
            int pixels = NFIBCBEAKNHFCILACOGNIFMNGJELOIFFGGOE.NBMGBAMOHHIGOPCHMAEBPJMJPFLANJABBKNN(size);
            this.IconList.ImageSize = new Size(pixels, pixels);
            // Fills the extension cache with the icon for the key built from the local application
            // data path plus ".FOLDER" before any request arrives.
            this.GetIconIndex(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ".FOLDER");
        }
        /// <summary>
        /// The images and the index dictionaries are cleared together.
        /// </summary>
        public void Reset(string folder)
        {
            // Indexes in both maps are positions in this list, so clearing only the images would
            // leave them pointing at missing or wrong images.
            this.IconList.Images.Clear();
            this.extensionIconIndexes.Clear();
            this.itemIconIndexes.Clear();
            this.currentFolder = folder;
        }
        /// <summary>
        /// Maps each known size member to a fixed flag value; any other size gives 0, the same as
        /// MPOMOBEHNKFCIIONKFFCOCODDJAFLCFINMNK.
        /// </summary>
        private uint GetIconSizeFlag()
        {
            switch (this.iconSize)
            {
                case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.EFJBPCGCHIBBGCEKJHIEKLLPFFHILIODODIC:
                    return 4;
                case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.BNEGGJKLLPIEBOKFBNOPACEKKBFPIGHGMFJL:
                    return 2;
                case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.MPOMOBEHNKFCIIONKFFCOCODDJAFLCFINMNK:
                    return 0;
                case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.HELLHJOLFGHLLOBPJBMGCEDCBMCBBLIDIOKL:
                    return 1;
                default:
                    return 0;
            }
        }
        internal int GetFolderIconIndex(DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA.FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE folder)
        {
            // When this test passes, only known special folders and drive roots get an icon and
            // any other folder gets -1; folders failing the test share the ".FOLDER" icon.
            if (folder.IKPILJFAIIFFNHFBKPOMEJKOMLDGNFBNONPB())
            {
                string key = "";
                if (folder.FullPath == Environment.GetFolderPath(Environment.SpecialFolder.Personal))
                {
                    key = ".MYDOCUMENTS";
                }
                else if (folder.FullPath == Environment.GetFolderPath(Environment.SpecialFolder.MyComputer))
                {
                    key = ".MYCOMPUTER";
                }
                else if (folder.FullPath == Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
                {
                    key = ".MYMUSIC";
                }
                else if (folder.FullPath == Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
                {
                    key = ".MYPICTURES";
                }
                else if (folder.FullPath == Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))
                {
                    key = ".DESKTOP";
                }
                else if (Regex.IsMatch(folder.FullPath, @"\w:\\$"))
                {
                    // For example C:\ matches, the group captures C, and the key becomes
                    // C:\.DRIVEC, so each drive root gets its own key.
                    key = folder.FullPath + ".DRIVE" + Regex.Match(folder.FullPath, @"(\w):\\$").Result("${1}");
                }
                if (key.Length > 0)
                {
                    return this.GetIconIndex(key);
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return this.GetIconIndex(".FOLDER");
            }
        }
        public int GetIconIndex(string fileName)
        {
            // The lock keeps the check-then-add on the cache and the Add to IconList together,
            // since the worker adds thumbnails to the same list and would shift the Count - 1
            // position read here.
            lock (this)
            {
                string extension = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.MDHNIFJOCJGKFJMODFDHDOLLIIAFIIMDHEFD(fileName);
                if (this.extensionIconIndexes.ContainsKey(extension))
                {
                    return this.extensionIconIndexes[extension];
                }
                else
                {
                    Icon icon = NFIBCBEAKNHFCILACOGNIFMNGJELOIFFGGOE.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IDEGMHDEOCAMAOHJGCDBLFPBGBEFKHCNGEMF(fileName, this.iconSize);
                    if (icon != null)
                    {
                        this.IconList.Images.Add(icon);
                        icon.Dispose();
                        // The new image is last in the list, so with three images already present
                        // it is stored and returned as 3.
                        this.extensionIconIndexes.Add(extension, this.IconList.Images.Count - 1);
                        return this.IconList.Images.Count - 1;
                    }
                    else
                    {
                        // A miss is cached too, so later names with the same extension return -1
                        // without asking again.
                        this.extensionIconIndexes.Add(extension, -1);
                        return -1;
                    }
                }
            }
        }
        public int GetItemIconIndex(DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA.ALGAKHELMKFCFGEOACAIJBHPPCKBPGOMPAFP item)
        {
            if (this.itemIconIndexes.ContainsKey(item))
            {
                int index = this.itemIconIndexes[item];
                // -1 marks a failed thumbnail, and the item then falls back to the icon for its
                // extension.
                if (index == -1)
                {
                    return this.GetIconIndex(item.Name);
                }
                else
                {
                    return index;
                }
            }
            else
            {
                string extension = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.MDHNIFJOCJGKFJMODFDHDOLLIIAFIIMDHEFD(item.Name);
                // This is a substring test against the joined list: if the extension comes back as
                // ".PNG", the lowercased ".png" occurs in it and a thumbnail is requested.
                bool shouldGetThumbnail = ".jpg.bmp.png.jpeg.tif.gif.avi.mp4.mov".Contains(extension.ToLower());
                // Thumbnails are not requested at the HELLHJOLFGHLLOBPJBMGCEDCBMCBBLIDIOKL size,
                // even for these extensions.
                if (iconSize != MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.HELLHJOLFGHLLOBPJBMGCEDCBMCBBLIDIOKL && shouldGetThumbnail)
                {
                    lock (this)
                    {
                        // An item that is queued or still loading is not queued again, and the
                        // caller keeps the extension icon until ThumbnailLoaded reports the
                        // thumbnail.
                        if (this.pendingThumbnails.Contains(item))
                        {
                            return this.GetIconIndex(item.Name);
                        }
                        else
                        {
                            this.pendingThumbnails.Add(item);
                            // Only one worker runs at a time, and while it exists it picks up
                            // newly queued items on its own.
                            if (this.thumbnailWorker == null)
                            {
                                this.thumbnailWorker = new BackgroundWorker();
                                this.thumbnailWorker.DoWork += ThumbnailWorker_DoWork;
                                this.thumbnailWorker.RunWorkerCompleted += ThumbnailWorker_RunWorkerCompleted;
                                object[] arguments = new object[] { item };
                                this.thumbnailWorker.RunWorkerAsync(arguments);
                            }
                            // The extension icon comes back at once as a placeholder while the
                            // thumbnail loads.
                            return this.GetIconIndex(item.Name);
                        }
                    }
                }
                else
                {
                    return this.GetIconIndex(item.Name);
                }
            }
        }
        /// <summary>
        /// Drains pendingThumbnails front to back on the worker thread, loading each item's shell
        /// thumbnail at the matching size and stopping when the queue is empty.
        /// </summary>
        private void ThumbnailWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA.ALGAKHELMKFCFGEOACAIJBHPPCKBPGOMPAFP item = null;
            while (true)
            {
                lock (this)
                {
                    if (this.pendingThumbnails.Count > 0)
                    {
                        // The item is read but left in the queue, so GetItemIconIndex still sees
                        // it as pending while it loads.
                        item = this.pendingThumbnails[0];
                    }
                    else
                    {
                        break;
                    }
                }
                Icon thumbnail = null;
                try
                {
                // Any exception from the shell lookup or the thumbnail access becomes a null
                // thumbnail and is handled like a failed load.
                ShellFile shellFile = ShellFile.FromFilePath(item.FullPath);
                switch (this.iconSize)
                {
                    case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.EFJBPCGCHIBBGCEKJHIEKLLPFFHILIODODIC:
                        thumbnail = shellFile.Thumbnail.ExtraLargeIcon;
                        break;
                    case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.BNEGGJKLLPIEBOKFBNOPACEKKBFPIGHGMFJL:
                        thumbnail = shellFile.Thumbnail.LargeIcon;
                        break;
                    case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.MPOMOBEHNKFCIIONKFFCOCODDJAFLCFINMNK:
                        thumbnail = shellFile.Thumbnail.MediumIcon;
                        break;
                    case MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.HELLHJOLFGHLLOBPJBMGCEDCBMCBBLIDIOKL:
                        thumbnail = shellFile.Thumbnail.SmallIcon;
                        break;
                }
                }
                catch
                {
                    thumbnail = null;
                }
                if (thumbnail == null)
                {
                    // The ContainsKey check keeps a repeated load of the same item from throwing
                    // on a duplicate key, and the first recorded result stays.
                    if (!this.itemIconIndexes.ContainsKey(item))
                    {
                        this.itemIconIndexes.Add(item, -1);
                    }
                }
                else
                {
                    try
                    {
                        // Adding the image and reading Count - 1 under the lock stops another Add
                        // from moving the position between the two steps.
                        lock (this)
                        {
                            this.IconList.Images.Add(thumbnail);
                            if (!this.itemIconIndexes.ContainsKey(item))
                            {
                                this.itemIconIndexes.Add(item, this.IconList.Images.Count - 1);
                            }
                            if (this.ThumbnailLoaded != null)
                            {
                                this.ThumbnailLoaded(item, this.IconList.Images.Count - 1);
                            }
                        }
                    }
                    catch
                    {
                        // If the Add or an event handler throws, the item is marked -1 unless it
                        // already has an entry, so it falls back to its extension icon.
                        if (!this.itemIconIndexes.ContainsKey(item))
                        {
                            this.itemIconIndexes.Add(item, -1);
                        }
                    }
                }
                lock (this)
                {
                    // Removing only after processing, and testing Count under the same lock, means
                    // an item queued during this load is still handled by this run.
                    this.pendingThumbnails.Remove(item);
                    if (this.pendingThumbnails.Count <= 0)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Runs after DoWork returns; clearing the field lets GetItemIconIndex start a fresh worker
        /// for the next queued item.
        /// </summary>
        private void ThumbnailWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            lock (this)
            {
                if (this.thumbnailWorker != null)
                {
                    this.thumbnailWorker.Dispose();
                    this.thumbnailWorker = null;
                }
            }
        }
        public void Dispose()
        {
            lock (this)
            {
                // Emptying the queue makes the worker's next Count check fail, so a running loop
                // ends after its current item.
                this.pendingThumbnails.Clear();
                if (this.thumbnailWorker != null)
                {
                    this.thumbnailWorker.Dispose();
                    this.thumbnailWorker = null;
                }
            }
        }
    }
}
