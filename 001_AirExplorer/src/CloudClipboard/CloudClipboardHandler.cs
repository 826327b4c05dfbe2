/*
 * Puts cloud items on the clipboard or into a drag operation and performs the transfer when they
 * are pasted or dropped on a target path. One shared instance owns two reusable data objects, each
 * refilled on every cut, copy or drag and wired in the constructor to its own paste handler
 * through the txskL1Peex event, whose handler receives the target path. Both directions rely on
 * the "cloudfiles" entry built by CreateCloudFileList, which stores each item's path and account
 * identity so the paste side can look the item up again. Transfers go through
 * A21JPHQbS8G4kBImkc0.KDRJ42aaDQ, with a flag that is true only when the stored drop effect is the
 * one CopyToClipboard writes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
namespace CloudClipboard
{
    internal class CloudClipboardHandler
    {
        private static CloudClipboardHandler instance;
        private Mw4ZVBQFnu55luURTyH.pIEXdqQPSG3Aqj3c39K dragData;
        private Mw4ZVBQFnu55luURTyH.pIEXdqQPSG3Aqj3c39K clipboardData;
        public static CloudClipboardHandler Instance { get { return instance; } }
        public CloudClipboardHandler()
        {
            dragData = new Mw4ZVBQFnu55luURTyH.pIEXdqQPSG3Aqj3c39K();
            clipboardData = new Mw4ZVBQFnu55luURTyH.pIEXdqQPSG3Aqj3c39K();
            clipboardData.txskL1Peex += new ruR39SJ9ErrACoTs8XR.PathChangedHandler(OnClipboardDataPasted);
            dragData.txskL1Peex += new ruR39SJ9ErrACoTs8XR.PathChangedHandler(OnDragDataPasted);
        }
        /// <summary>
        /// All or nothing: returns null for an empty list, or as soon as any item has no source or
        /// no account, so a partial list is never produced.
        /// </summary>
        private static aOrCl8kCNLv6VTl6eI2.MlyC7Xkv6xt8Ot2rTG4 CreateCloudFileList(List<CloudClient.Model.ICloudItem> items)
        {
            if (items.Count == 0) return null;
            aOrCl8kCNLv6VTl6eI2.MlyC7Xkv6xt8Ot2rTG4 cloudFiles = new aOrCl8kCNLv6VTl6eI2.MlyC7Xkv6xt8Ot2rTG4();
            foreach (CloudClient.Model.ICloudItem iCloudItem in items)
            {
                kQyWq7kOCWeL7rhGhG0.mMQSdKkrhrkfI8lWmck entry = new kQyWq7kOCWeL7rhGhG0.mMQSdKkrhrkfI8lWmck();
                entry.cmUxYf2Edd = iCloudItem.FullPath;
                QSw7d9QdDowkqBbpKZ3.A21JPHQbS8G4kBImkc0 source = g0qQCyGXsEkwXKWmElp.inFjCAGyKx70N6TTm5v.Go3wZ6SbO8().XHdwJMIb84(iCloudItem);
                if (source != null && source.Account != null)
                {
                    entry.CPxxdeSXVQ = source.Account.Name;
                    entry.rj8xwsaup4 = source.Account.Provider;
                    entry.HJTx2oLvMb = source.Account.DisplayName;
                    cloudFiles.BEbxVLobIH.Add(entry);
                }
                else
                    return null;
            }
            return cloudFiles;
        }
        public object CreateDragData(List<CloudClient.Model.ICloudItem> items)
        {
            if (items == null || items.Count == 0) return null;
            dragData.XWckm2rLtb();
            dragData.SetData("FileGroupDescriptorW", null);
            dragData.SetData("FileContents", null);
            dragData.SetData("Performed DropEffect", null);
            // Stores the list itself under its own type so OnDragDataPasted can read it back with
            // typeof(List<ICloudItem>); the three shell formats are set to null just before this.
            dragData.SetData(items);
            dragData.SetData("cloudfiles", CreateCloudFileList(items));
            // The same dragData object is returned on every call, so a new drag replaces the
            // contents of the previous one.
            return dragData;
        }
        private void OnDragDataPasted(object sender, string targetPath)
        {
            List<CloudClient.Model.ICloudItem> list = dragData.GetData(typeof(List<CloudClient.Model.ICloudItem>)) as List<CloudClient.Model.ICloudItem>;
            if (list != null && list.Count > 0)
            {
                ApplicationLauncher.MainApplicationContext.GetInstance().P2GLsuafHa().L3NaqBHFA2();
                QSw7d9QdDowkqBbpKZ3.A21JPHQbS8G4kBImkc0.KDRJ42aaDQ(list, targetPath, false, VR4YJhkBfVJP6THwI04.WG8lgikVEJttJqRXIKT.None);
            }
        }
        public void CutToClipboard(List<CloudClient.Model.ICloudItem> items)
        {
            if (items == null || items.Count == 0) return;
            // Four-byte little-endian drop effect; OnClipboardDataPasted treats only the 2 written
            // by CopyToClipboard as isMirror, so this value leads to false.
            byte[] bytes = new byte[] { 5, 00, 00, 00 };
            MemoryStream dropEffect = new MemoryStream();
            dropEffect.Write(bytes, 0, bytes.Length);
            clipboardData.XWckm2rLtb();
            clipboardData.SetData("FileGroupDescriptorW", null);
            clipboardData.SetData("FileContents", null);
            clipboardData.SetData("Performed DropEffect", null);
            clipboardData.SetData("cloudfiles", CreateCloudFileList(items));
            // Also offers the full paths as newline-separated text; any failure here is ignored so
            // the cloud data is still placed.
            try
            {
                string str = "";
                foreach (CloudClient.Model.ICloudItem iCloudItem in items)
                {
                    if (str.Length > 0) str += Environment.NewLine;
                    str += iCloudItem.FullPath;
                }
                clipboardData.SetText(str);
            }
            catch { }
            clipboardData.SetData("Preferred DropEffect", dropEffect);

            // Passing false means the data object is not kept on the clipboard after the
            // application exits.
            Clipboard.SetDataObject(clipboardData, false);

        }
        /// <summary>
        /// Unlike CutToClipboard, this sets no text and does not reset "Performed DropEffect".
        /// </summary>
        public void CopyToClipboard(List<CloudClient.Model.ICloudItem> items)
        {
            byte[] bytes = new byte[] { 0x02, 00, 00, 00 };
            MemoryStream dropEffect = new MemoryStream();
            dropEffect.Write(bytes, 0, bytes.Length);
            clipboardData.XWckm2rLtb();
            clipboardData.SetData("FileGroupDescriptorW", null);
            clipboardData.SetData("FileContents", null);
            clipboardData.SetData("cloudfiles", CreateCloudFileList(items));
            clipboardData.SetData("Preferred DropEffect", dropEffect);
            Clipboard.SetDataObject(clipboardData, false);
        }
        private void OnClipboardDataPasted(object sender, string targetPath)
        {
            aOrCl8kCNLv6VTl6eI2.MlyC7Xkv6xt8Ot2rTG4 cloudFiles = (aOrCl8kCNLv6VTl6eI2.MlyC7Xkv6xt8Ot2rTG4)clipboardData.GetData("cloudfiles");
            MemoryStream memoryStream = clipboardData.GetData("Preferred DropEffect", true) as MemoryStream;
            bool isMirror = false;
            if (memoryStream != null)
            {
                byte[] array = new byte[4];
                memoryStream.Seek(0L, SeekOrigin.Begin);
                memoryStream.Read(array, 0, 4);
                // Only the exact bytes 2, 0, 0, 0 count; a missing stream or any other value
                // leaves isMirror false.
                isMirror = (array[0] == 2 && array[1] == 0 && array[2] == 0 && array[3] == 0);
            }
            List<CloudClient.Model.ICloudItem> list = new List<CloudClient.Model.ICloudItem>();
            if (cloudFiles != null)
            {
                ApplicationLauncher.MainApplicationContext.GetInstance().P2GLsuafHa().L3NaqBHFA2();
                foreach (kQyWq7kOCWeL7rhGhG0.mMQSdKkrhrkfI8lWmck entry in cloudFiles.BEbxVLobIH)
                {
                    CloudClient.Model.ICloudItem iCloudItem = null;
                    // Rebuilds each item from the stored provider, account name and display name
                    // plus its path; entries that no longer resolve are skipped rather than
                    // failing the paste.
                    QSw7d9QdDowkqBbpKZ3.A21JPHQbS8G4kBImkc0 source = g0qQCyGXsEkwXKWmElp.inFjCAGyKx70N6TTm5v.Go3wZ6SbO8().CWMwSN7j39(entry.rj8xwsaup4, entry.CPxxdeSXVQ, entry.HJTx2oLvMb);
                    if (source != null)
                    {
                        iCloudItem = source.HXYvDn1FDL(entry.cmUxYf2Edd);
                    }
                    if (iCloudItem != null)
                    {
                        list.Add(iCloudItem);
                    }
                }
                // Nothing is transferred when no entry resolves.
                if (list.Count > 0)
                {
                    QSw7d9QdDowkqBbpKZ3.A21JPHQbS8G4kBImkc0.KDRJ42aaDQ(list, targetPath, isMirror, VR4YJhkBfVJP6THwI04.WG8lgikVEJttJqRXIKT.None);
                }
            }
        }
        static CloudClipboardHandler() { instance = new CloudClipboardHandler(); }
    }
}
