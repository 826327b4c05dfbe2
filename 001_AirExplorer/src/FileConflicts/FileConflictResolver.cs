using CloudClient;
using CloudClient.Export;
using CloudClient.Model;
using PSTaskDialog;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using JI5eSE4IKQI6bpFG4O8;
using znnQiUvl1Jub9PBaEdL;
using  SJlTun9vIgat1yYQcYC;
using chY75IvqGVrqTYKKsRh;
using OpBcKVvcLfqxbhF0sSw;
using wjl6G24DNcObEkYqqiP;

namespace FileConflicts
{
    /// <summary>
    /// Finds local files that would be overwritten by a download of cloud items into one folder and
    /// records the user's choice for each.
    /// </summary>
    class FileConflictResolver
    {
        string targetFolder;
        List<ICloudItem> sourceItems;
        ConflictAction defaultAction;
        private List<ConflictItem> conflicts;
        /// <summary>
        /// A default action other than Unknown is applied to every conflict without asking.
        /// </summary>
        public FileConflictResolver(string folder, List<ICloudItem> sources, ConflictAction action = ConflictAction.Unknown)
        {
            targetFolder = folder;
            sourceItems = sources;
            defaultAction = action;
        }
        private void FindConflicts()
        {
            // Rebuilt from scratch on each call, so any choices already recorded are discarded.
            conflicts = new List<ConflictItem>();
            foreach (var source in sourceItems)
            {
                if (source is ICloudFile)
                {
                    if (File.Exists(Path.Combine(targetFolder, source.Name)))
                    {
                        ConflictItem iconflict = new ConflictItem(targetFolder, source);
                        conflicts.Add(iconflict);
                    }
                }
                else if (source is ICloudFolder)
                {
                    // Called before the folder's Files and SubDirectories are read below.
                    AccountContext.xgIQ1NUU3Q(source as ICloudFolder, false);
                    FindFolderConflicts(targetFolder, source as ICloudFolder);
                }
            }
        }
        /// <summary>
        /// Walks the cloud folder tree alongside the local one; a subtree whose local folder does
        /// not exist cannot conflict and is skipped.
        /// </summary>
        private void FindFolderConflicts(string parentPath, ICloudFolder cloudFolder)
        {
            // Any failure while walking silently ends the search for this subtree; conflicts found
            // before it are kept.
            try
            {
                string folderpath = Path.Combine(parentPath, cloudFolder.Name);
                if (!Directory.Exists(folderpath))
                    return;
                foreach (var file in cloudFolder.Files)
                {
                    if (File.Exists(Path.Combine(folderpath, file.Name)))
                    {
                        ConflictItem iconflict = new ConflictItem(folderpath, file);
                        conflicts.Add(iconflict);
                    }
                }
                foreach (var folder in cloudFolder.SubDirectories)
                {
                    FindFolderConflicts(folderpath, folder);
                }
            }
            catch 
            { }
        }
        private int CountUnresolved()
        {
            int count = 0;
            foreach (ConflictItem iconflict in conflicts)
            {
                if (iconflict.V1jwAvbEXk == ConflictAction.Unknown)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Returns the action for one item, asking the user the first time a conflict is met. Items
        /// with no conflict get NoConflict.
        /// </summary>
        public ConflictAction Ndswda5wbj(ICloudItem item)
        {
            // Serializes callers so that the conflict list is built once and only one dialog is
            // shown at a time.
            lock (this)
            {
                if (conflicts == null)
                {
                    FindConflicts();
                }
                // Items are matched by reference, so the caller must pass the same instances given
                // to the constructor.
                foreach (ConflictItem iconflict in conflicts)
                {
                    if (iconflict.OZLwpNYHIK == item)
                    {
                        if (defaultAction != ConflictAction.Unknown)
                        {
                            iconflict.V1jwAvbEXk = defaultAction;
                        }
                        // An answer already given, directly or through the apply-to-all box, is
                        // reused without asking again.
                        if (iconflict.V1jwAvbEXk != ConflictAction.Unknown)
                        {
                            return iconflict.V1jwAvbEXk;
                        }
                        try
                        {
                            // If the native dialog throws, it is shown again in emulation mode.
                            Utils.RunOnUIThread(new MethodInvoker(delegate { ShowConflictDialog(iconflict, false); }));
                        }
                        catch
                        {
                            Utils.RunOnUIThread(new MethodInvoker(delegate { ShowConflictDialog(iconflict, true); }));
                        }
                        // Still Unknown if the dialog returned a button index not handled below.
                        return iconflict.V1jwAvbEXk;
                    }
                }
                return ConflictAction.NoConflict;
            }
        }
        /// <summary>
        /// Shows the replace, skip or keep-both prompt and stores the answer on the conflict.
        /// </summary>
        private void ShowConflictDialog(ConflictItem conflict, bool emulate)
        {
            var lang = Localizer.qICyM85jDi();
            FileInfo localfile = new FileInfo(Path.Combine(conflict.p9bwTyy4A9, conflict.OZLwpNYHIK.Name));

            string bigger1 = "";
            string bigger2 = "";
            string newer1 = "";
            string newer2 = "";
            // Equal sizes or equal times mark neither side.
            if (conflict.OZLwpNYHIK.Size > localfile.Length)
            {
                bigger1 = " (" + lang.RdXyEq3dSR("BIGGER") + ")";
            }
            else if (conflict.OZLwpNYHIK.Size < localfile.Length)
            {
                bigger2 = " (" + lang.RdXyEq3dSR("BIGGER") + ")";
            }
            if (conflict.OZLwpNYHIK.UpdatedTime > localfile.LastWriteTime)
            {
                newer1 = " (" + lang.RdXyEq3dSR("NEWER") + ")";
            }
            else if (conflict.OZLwpNYHIK.UpdatedTime < localfile.LastWriteTime)
            {
                newer2 = " (" + lang.RdXyEq3dSR("NEWER") + ")";
            }
            string str1 = conflict.OZLwpNYHIK.Name + "\n" + conflict.OZLwpNYHIK.FullPath + "\n" + lang.RdXyEq3dSR("FILESIZE") + ": " + AppInfo.rGNpBATYwy(conflict.OZLwpNYHIK.Size) + bigger1 + "\n" + lang.RdXyEq3dSR("FILEDATE") + ": " + conflict.OZLwpNYHIK.UpdatedTime.ToString() + newer1;
            string str2 = localfile.Name + "\n" + localfile.Directory.FullName + "\n" + lang.RdXyEq3dSR("FILESIZE") + ": " + AppInfo.rGNpBATYwy(localfile.Length) + bigger2 + "\n" + lang.RdXyEq3dSR("FILEDATE") + ": " + localfile.LastWriteTime.ToString() + newer2;
            string copyas = Path.GetFileName(AppInfo.R7Npj3gPB2(localfile.FullName));
            cTaskDialog.ForceEmulationMode = emulate;
            // Offered only when more than this conflict is unresolved, since there is nothing else
            // to apply the choice to.
            int r = cTaskDialog.ShowCommandBox(WindowProvider.WoQmxAAM0Z().lZgm574hkf(), lang.RdXyEq3dSR("COPYFILE"), lang.RdXyEq3dSR("ALREADYCONTAINS"), lang.RdXyEq3dSR("CLICKKEEP"), "", "", (CountUnresolved() > 1 ? lang.WLKySpBx6y("DOACTIONFORALL", CountUnresolved().ToString()) : ""), lang.RdXyEq3dSR("COPYANDREPLACE") + "\n" + str1 + "|" + lang.RdXyEq3dSR("DONTCOPY") + "\n" + str2 + "|" + lang.RdXyEq3dSR("COPYKEEP") + "\n" + lang.WLKySpBx6y("COPYRENAMETO", copyas), true, eSysIcons.None, eSysIcons.Warning);
            // Command indexes follow the order of the three "|"-separated entries; -1 means the
            // dialog was closed and counts as Skip.
            if (r == 0)
            {
                conflict.V1jwAvbEXk = ConflictAction.OverrideAll;
            }
            else if (r == 1 || r == -1)
            {
                conflict.V1jwAvbEXk = ConflictAction.Skip;
            }
            else if (r == 2)
            {
                conflict.V1jwAvbEXk = ConflictAction.Rename;
            }
            // Copies the answer only onto conflicts still Unknown, leaving earlier choices
            // unchanged.
            if (cTaskDialog.VerificationChecked)
            {
                foreach (ConflictItem iconflict in conflicts)
                {
                    if (iconflict.V1jwAvbEXk == ConflictAction.Unknown)
                    {
                        iconflict.V1jwAvbEXk = conflict.V1jwAvbEXk;
                    }
                }
            }
        }
    }
}
