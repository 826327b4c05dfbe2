/*
 * Puts cloud items into drag data or onto the clipboard and, when that data is pasted, turns it
 * back into items for AccountLink.PasteItems. The shared instance holds two reused data objects:
 * one for drag and one for clipboard copy and cut, each with its own AfterDataPaste handler. The
 * drag path stores the item list itself, so its paste uses the same objects. The clipboard path
 * stores a bundle of paths with account identity, plus four bytes under "Preferred DropEffect". On
 * paste it resolves each entry again through AccountLookup and treats the byte pattern 2,0,0,0 as
 * a cut.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using System.ComponentModel;

namespace ClipboardTransfer
{
    class ClipboardService
    {
        /// <summary>
        /// Filled by the static constructor before first use; GetInstance returns this object.
        /// </summary>
        private static ClipboardService instance;
        /// <summary>
        /// cutDataObject serves drag data and cutIDataObject serves copy and cut; each call clears
        /// and refills the same object.
        /// </summary>
        DataObject cutDataObject, cutIDataObject;

        static ClipboardService()
        {
            instance = new ClipboardService();
        }

        public static ClipboardService GetInstance()
        {
            return instance;
        }

        public ClipboardService()
        {
            cutDataObject = new DataObject();
            cutIDataObject = new DataObject();
            // The handlers are attached once here, and the objects are reused, so these handlers
            // run for every later paste.
            cutIDataObject.AfterDataPaste       += new DataChangedHandler(cutIDataObject_AfterDataPaste);
            cutDataObject.AfterDataPaste        += new DataChangedHandler(cutDataObject_AfterDataPaste);
        }
        /// <summary>
        /// Returns null for an empty list or as soon as any item has no link or account, dropping
        /// entries already added. For example, with three items where the second has no account,
        /// the result is null even though the first entry was built.
        /// </summary>
        private static CloudFileBundle GetCloudFilesDescriptor(List<ICloudItem> items)
        {
            if (items.Count == 0)
                return null;
            CloudFileBundle cd = new CloudFileBundle();
            foreach (ICloudItem item in items)
            {
                BundleEntry fd = new BundleEntry();
                fd.FullPath = item.FullPath;
                AccountLink cm = AccountLookup.GetInstance().GetLinkForItem(item);
                if (cm != null && cm.Account != null)
                {
                    fd.AccountName = cm.Account.Name;
                    fd.AccountProvider = cm.Account.Provider;
                    fd.AccountDN = cm.Account.DisplayName;
                    cd.files.Add(fd);
                }
                else
                    return null;//don't use serialized info across accounts
            }
            return cd;
        }

        public object CreateDragData(List<ICloudItem> items)
        {
            if (items == null || items.Count == 0)
                return null;
            // Stale data is cleared first, and the three system formats are set to null so that
            // earlier shell data does not stay in the object.
            cutDataObject.CleanUpDataObject();
            cutDataObject.SetData("FileGroupDescriptorW", null);
            cutDataObject.SetData("FileContents", null);
            cutDataObject.SetData("Performed DropEffect", null);//reset some system clipdata formats
            // The list is stored under its own type, which lets the drag paste handler get it back
            // with GetData(typeof(List<ICloudItem>)).
            cutDataObject.SetData(items);
            cutDataObject.SetData("cloudfiles", GetCloudFilesDescriptor(items));
            return cutDataObject;
        }

        /// <summary>
        /// Pastes the live item objects stored for the drag, not the bundle, and always passes
        /// false for the cut flag.
        /// </summary>
        void cutDataObject_AfterDataPaste(object sender, string DataFormat)
        {
            List<ICloudItem> col = cutDataObject.GetData(typeof(List<ICloudItem>)) as List<ICloudItem>;
            if (col != null && col.Count > 0)
            {
                Front.GetFrontInstance().GetActiveWindow().PreparePaste();
                AccountLink.PasteItems(col, DataFormat, false, ConflictAction.Undefined);
            }
        }

        public void CopyToClipboard(List<ICloudItem> items)
        {
            if (items == null || items.Count == 0)
                return;
            // These bytes do not equal the 2,0,0,0 pattern, so the paste handler treats this data
            // as a copy.
            byte[] copyEffect = new byte[] { 5, 0, 0, 0 };
            MemoryStream dropEffect = new MemoryStream();
            dropEffect.Write(copyEffect, 0, copyEffect.Length);
            cutIDataObject.CleanUpDataObject();
            cutIDataObject.SetData("FileGroupDescriptorW", null);
            cutIDataObject.SetData("FileContents", null);
            cutIDataObject.SetData("Performed DropEffect", null);//reset some system clipdata formats
            cutIDataObject.SetData("cloudfiles", GetCloudFilesDescriptor(items));
            try
            {
                // Joins the paths with Environment.NewLine, so "/a" and "/b" become "/a", a
                // newline, then "/b". If this fails it is ignored, and only the text format is
                // left out.
                string filepaths = "";
                foreach (ICloudItem item in items)
                {
                    if (filepaths.Length > 0)
                        filepaths += System.Environment.NewLine;
                    filepaths += item.FullPath;
                }
                cutIDataObject.SetText(filepaths);
            }
            catch { }
            cutIDataObject.SetData("Preferred DropEffect", dropEffect);
            // With false, the data is not kept on the clipboard after the application exits.
            Clipboard.SetDataObject(cutIDataObject, false);
        }

        public void CutToClipboard(List<ICloudItem> items)
        {
            // The paste handler reads 2,0,0,0 as a cut; no plain-text format is set on this path.
            byte[] moveEffect = new byte[] { 2, 0, 0, 0 };
            MemoryStream dropEffect = new MemoryStream();
            dropEffect.Write(moveEffect, 0, moveEffect.Length);
            cutIDataObject.CleanUpDataObject();
            cutIDataObject.SetData("FileGroupDescriptorW", null);
            cutIDataObject.SetData("FileContents", null);
            cutIDataObject.SetData("cloudfiles", GetCloudFilesDescriptor(items));
            cutIDataObject.SetData("Preferred DropEffect", dropEffect);
            Clipboard.SetDataObject(cutIDataObject, false);
        }

        /// <summary>
        /// Without a "Preferred DropEffect" stream, isCut stays false and the paste is a copy.
        /// </summary>
        void cutIDataObject_AfterDataPaste(object sender, string DataFormat)
        {
            CloudFileBundle cd = (CloudFileBundle)cutIDataObject.GetData("cloudfiles");

            MemoryStream me = cutIDataObject.GetData("Preferred DropEffect", true) as MemoryStream;
            bool isCut = false;
            if (me != null)
            {
                byte[] data = new byte[4];
                me.Seek(0, SeekOrigin.Begin);
                me.Read(data, 0, 4);
                isCut = data[0] == 2 && data[1] == 0 && data[2] == 0 && data[3] == 0;
            }

            List<ICloudItem> cloudItems = new List<ICloudItem>();
            if (cd != null)
            {
                Front.GetFrontInstance().GetActiveWindow().PreparePaste();
                foreach (BundleEntry fd in cd.files)
                {
                    ICloudItem item = null;
                    // Entries whose account or path no longer resolves are skipped. PreparePaste
                    // still runs, but PasteItems is called only when at least one item resolves.
                    AccountLink cm = AccountLookup.GetInstance().GetLink(fd.AccountProvider, fd.AccountName, fd.AccountDN);
                    if (cm != null)
                        item = cm.GetItemByPath(fd.FullPath);
                    if (item != null)
                        cloudItems.Add(item);
                }
                if (cloudItems.Count > 0)
                    AccountLink.PasteItems(cloudItems, DataFormat, isCut, ConflictAction.Undefined);
            }
        }
    }
}
