/*
 * Decides, per item, what to do when a copied file's name already exists in the destination,
 * asking the user with a task dialog. The first ResolveConflict call builds the conflict list:
 * top-level files whose name exists in the destination, and files inside source folders whose
 * matching destination subfolder already holds a file of that name. Every call looks the item up
 * in this list. An item not found gives NoConflict; a remembered or earlier decision is returned
 * at once; otherwise the dialog is shown on the UI thread and its answer is stored. Calls are
 * serialized by a lock on the instance.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace FileConflictExport
{
    class ConflictResolver
    {
        /// <summary>
        /// Null until the first ResolveConflict call, then built once and never rebuilt, so later
        /// changes in the destination are not seen.
        /// </summary>
        List<ConflictItem> conflictItems;
        CloudClient.Model.ICloudFolder dest;
        List<CloudClient.Model.ICloudItem> sources;
        /// <summary>
        /// Any value other than NotSelected is applied to every matched conflict, so the dialog is
        /// never shown.
        /// </summary>
        CloudClient.ConflictOptions rememberedResult = CloudClient.ConflictOptions.NotSelected;

        public ConflictResolver(CloudClient.Model.ICloudFolder dest, List<CloudClient.Model.ICloudItem> sources, CloudClient.ConflictOptions rememberedResult = CloudClient.ConflictOptions.NotSelected)
        {
            this.dest = dest;
            this.sources = sources;
            this.rememberedResult = rememberedResult;
        }

        /// <summary>
        /// Top-level sources that are neither ICloudFile nor ICloudFolder are ignored.
        /// </summary>
        private void BuildConflictsList()
        {
            conflictItems = new List<ConflictItem>();
            foreach (CloudClient.Model.ICloudItem item in sources)
            {
                if (item is CloudClient.Model.ICloudFile)
                {
                    string name = item.Name;
                    if (dest.GetFileByName(name) != null)
                    {
                        ConflictItem conflictItem = new ConflictItem(dest, item);
                        conflictItems.Add(conflictItem);
                    }
                }
                else if (item is CloudClient.Model.ICloudFolder)
                {
                    BuildConflictsListFromFolder(dest, item as CloudClient.Model.ICloudFolder);
                }
            }
        }
        /// <summary>
        /// When the destination has no subfolder with the source folder's name, nothing below it
        /// can clash. Example: copying folder A, which holds B/x.txt, into D checks D/A, then calls
        /// again with dest D/A and source B, then looks for x.txt in D/A/B.
        /// </summary>
        private void BuildConflictsListFromFolder(CloudClient.Model.ICloudFolder dest, CloudClient.Model.ICloudFolder source)
        {
            // Any exception abandons the rest of this branch silently; conflicts already added
            // stay in the list.
            try
            {
                dest.RefreshIfNeeded();
                CloudClient.Model.ICloudFolder subfolder = dest.GetSubfolderByName(source.Name);
                if (subfolder == null)
                    return;
                subfolder.RefreshIfNeeded();
                source.RefreshIfNeeded();
                //files
                foreach (CloudClient.Model.ICloudFile file in source.Files)
                {
                    if (subfolder.GetFileByName(file.Name) != null)
                    {
                        ConflictItem conflictItem = new ConflictItem(subfolder, file);
                        conflictItems.Add(conflictItem);
                    }
                }

                foreach (CloudClient.Model.ICloudFolder folder in source.SubDirectories)
                {
                    // dest.GetSubfolderByName(source.Name) gives the same subfolder found above,
                    // which becomes the destination for each child folder.
                    BuildConflictsListFromFolder(dest.GetSubfolderByName(source.Name), folder);
                }
            }
            catch { }
        }

        /// <summary>
        /// Counts conflicts still undecided, including the one being asked about. The dialog offers
        /// its "for all" option only when this is above one.
        /// </summary>
        private int ItemsNeedingDecision()
        {
            int ndecision = 0;
            foreach (ConflictItem item in conflictItems)
            {
                if (item.result == CloudClient.ConflictOptions.NotSelected)
                    ndecision++;
            }
            return ndecision;
        }

        public CloudClient.ConflictOptions ResolveConflict(CloudClient.Model.ICloudItem item)
        {
            lock (this)
            {
                //build conflict list
                if (conflictItems == null)
                    BuildConflictsList();

                //check item
                foreach (ConflictItem ci in conflictItems)
                {
                    // Matches by reference, so callers must pass the same ICloudFile instances
                    // enumerated from the source folders; an item with no match falls through to
                    // NoConflict.
                    if (ci.source == item)
                    {
                        if (rememberedResult != CloudClient.ConflictOptions.NotSelected)
                            ci.result = rememberedResult;

                        if (ci.result != CloudClient.ConflictOptions.NotSelected)
                            return ci.result;
                        else
                        {
                            ConflictItem conflict = ci;
                            try
                            {
                                // If showing the dialog throws, it is tried again with dialog
                                // emulation forced on.
                                CloudClient.Export.Utils.RunOnUIThread(new MethodInvoker(() => RaiseConflict(conflict, false)));
                            }
                            catch
                            {
                                CloudClient.Export.Utils.RunOnUIThread(new MethodInvoker(() => RaiseConflict(conflict, true)));
                            }
                            // This is still NotSelected when the dialog returns a value that the
                            // switch in RaiseConflict does not map.
                            return ci.result;
                        }
                    }
                }

                //default
                return CloudClient.ConflictOptions.NoConflict;
            }
        }

        void RaiseConflict(ConflictItem ip, bool simulationmode)
        {
            // fi is the existing destination file with the same name as the source.
            CloudClient.Model.ICloudFile fi = ip.dest.GetFileByName(ip.source.Name);
            string cursize = "";
            string newsize = "";
            string curdate = "";
            string newdate = "";

            // Each tag goes on the side that is larger or newer. A 10 MB source against an 8 MB
            // existing file tags the source line "BIGGER"; equal sizes or dates add no tag.
            if (ip.source.Size > fi.Size)
                cursize = " (" + Localization2.Localizer.GetInstance().Translate("BIGGER") + ")";
            else if (ip.source.Size < fi.Size)
                newsize = " (" + Localization2.Localizer.GetInstance().Translate("BIGGER") + ")";

            if (ip.source.UpdatedTime > fi.UpdatedTime)
                curdate = " (" + Localization2.Localizer.GetInstance().Translate("NEWER") + ")";
            else if (ip.source.UpdatedTime < fi.UpdatedTime)
                newdate = " (" + Localization2.Localizer.GetInstance().Translate("NEWER") + ")";

            string cur = ip.source.Name + "\n" + ip.source.FullPath + "\n" + Localization2.Localizer.GetInstance().Translate("FILESIZE") + ": " + AppInfo.FormatSize(ip.source.Size) + cursize + "\n" + Localization2.Localizer.GetInstance().Translate("FILEDATE") + ": " + ip.source.UpdatedTime.ToString() + curdate;
            string old = fi.Name + "\n" + fi.FullPath + "\n" + Localization2.Localizer.GetInstance().Translate("FILESIZE") + ": " + AppInfo.FormatSize(fi.Size) + newsize + "\n" + Localization2.Localizer.GetInstance().Translate("FILEDATE") + ": " + fi.UpdatedTime.ToString() + newdate;
            // The unique name offered for the rename choice is computed from the destination
            // folder and the source name.
            string autorename = AirExplorer.Core.QueuedTransfers.GetUniqueName(ip.dest, ip.source.Name);

            PSTaskDialog.cTaskDialog.ForceEmulationMode = simulationmode;
            // The three commands are joined with '|' in the order replace, skip, keep both, and
            // the return value is the index of the chosen command.
            int conRes = PSTaskDialog.cTaskDialog.ShowCommandBox(Form.ActiveForm, Localization2.Localizer.GetInstance().Translate("COPYFILE"), Localization2.Localizer.GetInstance().Translate("ALREADYCONTAINS"), Localization2.Localizer.GetInstance().Translate("CLICKKEEP"), "", "", (ItemsNeedingDecision() > 1 ? Localization2.Localizer.GetInstance().TranslateFormat("DOACTIONFORALL", ItemsNeedingDecision().ToString()) : ""), Localization2.Localizer.GetInstance().Translate("COPYANDREPLACE") + "\n" + cur + "|" + Localization2.Localizer.GetInstance().Translate("DONTCOPY") + "\n" + old + "|" + Localization2.Localizer.GetInstance().Translate("COPYKEEP") + "\n" + Localization2.Localizer.GetInstance().TranslateFormat("COPYRENAMETO", autorename), true, PSTaskDialog.eSysIcons.Question, PSTaskDialog.eSysIcons.Warning);
            // -1 is also treated as Skip; any other value leaves the result NotSelected.
            switch (conRes)
            {
                case 0:
                    ip.result = CloudClient.ConflictOptions.Overwrite;
                    break;
                case 1:
                case -1:
                    ip.result = CloudClient.ConflictOptions.Skip;
                    break;
                case 2:
                    ip.result = CloudClient.ConflictOptions.Rename;
                    break;
            }
            // When the box is checked, this answer is copied to every undecided conflict, so later
            // ResolveConflict calls return without showing a dialog.
            if (PSTaskDialog.cTaskDialog.VerificationChecked)
            {
                foreach (ConflictItem item in conflictItems)
                {
                    if (item.result == CloudClient.ConflictOptions.NotSelected)
                        item.result = ip.result;
                }
            }
        }

    }
}
