/*
 * Wraps local file-system entries for a file explorer. LocalItem holds a full path, a "new" flag
 * and the manager object passed to its constructor, and LocalFile fills in its fields from a
 * FileInfo. Deleting runs a shell FO_DELETE operation on the path and, if that succeeds, removes
 * the item from a collection returned by the manager. Renaming moves the file on disk first and
 * only then updates the cached path and name.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;
using System.IO;

namespace DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA
{
    internal class LocalItem : IFileSystemItem
    {
        #region IFileSystemItem Members

        /// <summary>
        /// While this flag is set, Delete returns false without touching the disk.
        /// </summary>
        private bool IsNew;

        public override string FullPath
        {
            get
            {
                return _fullPath;
            }
        }

        public bool GetIsNew()
        {
            return IsNew;
        }

        public void SetIsNew(bool e)
        {
            IsNew = e;
        }

        public FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE GetManager()
        {
            return manager;
        }
        #endregion

        public LocalItem(FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE e)
        {
            manager = e;
        }

        #region operate

        protected FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE manager;
        protected string _fullPath;

        /// <summary>
        /// The base version always fails, so only an overriding subclass such as LocalFile can
        /// rename.
        /// </summary>
        internal virtual bool Rename(string newName)
        {
            return false; ;
        }

        internal bool Delete()
        {
            if (GetIsNew())
                return false;

            try
            {
                // The delete operation's only source is this item's full path, and a true result
                // leads to removing the item from the manager's collection.
                if (new ZALRIZO.CEGFFDJOOCPNPHCJBDNEIFBCDIGBBOAJLMJH()
                {
                    PEHNHFLAAJPCBFPCBDDFKOFMCMMJMEAADNPF = new string[]{FullPath},
                    AJHLMHCBHNEEPHJGKDCFGBHNKOBFGMKLGLOB = new string[]{""},
                    JCGAHJJBCFJKEGGHIAOLCMEIBHCAPOPHIGMN = ZALRIZO.CEGFFDJOOCPNPHCJBDNEIFBCDIGBBOAJLMJH.IKLEFBAPHIAMCMJODOMEBNHPIPFGEDALJLLF.FO_DELETE,
                    PCDJBCCDMDJKBCOKIECMJFCPJBHELBPFABMM = IntPtr.Zero
                }.NBLFDOCFCLODHCPIKKBHHCHOHAPDECLOOJDL())
                {
                    // The item's own type picks the collection. A manager-typed item is removed
                    // from one collection, and anything else is treated as a LocalFile and removed
                    // from another.
                    if (this is FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)
                        (this as FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE).GetManager().EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN().Remove(this as FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE);
                    else
                        (this as LocalFile).GetManager().KJBNFMNHCDDGOMBIMINAINDOMLKOFBCBFHBE().Remove(this as LocalFile);
                    return true;
                }
                return false;
            }
            catch
            {
                // Any exception, from the shell call or the removal, is reported as false.
                return false;
            }
        }
        #endregion
    }


    internal class LocalFile : LocalItem
    {
        public LocalFile(FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE e, FileInfo f)
            : base(e)
        {
            // These values are captured once at construction, and only the path and name change
            // later, on rename.
            _fullPath = f.FullName;
            Name = f.Name;
            Size = f.Length;
            UpdatedTime = f.LastWriteTime;
            CreatedTime = f.CreationTime;
        }

        #region operate

        internal override bool Rename(string newName)
        {
            try
            {
                FileInfo fi = new FileInfo(FullPath);
                // The new name is joined to the current directory, so C:\docs\a.txt renamed to
                // b.txt becomes C:\docs\b.txt.
                string newPath = Path.Combine(fi.Directory.FullName, newName);
                fi.MoveTo(newPath);
                // If MoveTo throws, the cached path and name stay unchanged and the method returns
                // false.
                _fullPath = newPath;
                Name = newName;
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
