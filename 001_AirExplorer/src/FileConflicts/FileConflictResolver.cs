/*
 * Finds cloud items whose names clash with files already in a local target folder, then settles
 * each clash with a preset action or by asking the user. The conflict list is built on the first
 * ResolveConflict call. Files are checked directly against the target folder, while folders have
 * their tree loaded and are walked recursively against matching local subfolders. ResolveConflict
 * looks the item up, returns any action already chosen, and otherwise shows a task dialog on the
 * UI thread. The dialog's apply-to-all checkbox copies the chosen action to every conflict still
 * unresolved, so later calls return without prompting.
 */
using CloudClient;
using CloudClient.Export;
using CloudClient.Model;
using PSTaskDialog;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AirExplorer.Core;
using Localization2;
using ZALRIZO;

namespace FileConflicts
{
    class FileConflictResolver
    {
        string targetFolder;
        List<ICloudItem> sourceItems;
        /// <summary>
        /// When this is not NotSelected, it is written over a conflict's action each time that
        /// conflict is looked up, replacing anything the dialog stored.
        /// </summary>
        ConflictOptions defaultAction;
        /// <summary>
        /// Stays null until the first ResolveConflict call, which uses null to tell whether the
        /// scan has run.
        /// </summary>
        private List<ConflictItem> conflicts;
        public FileConflictResolver(string folder, List<ICloudItem> sources, ConflictOptions action = ConflictOptions.NotSelected)
        {
            targetFolder = folder;
            sourceItems = sources;
            defaultAction = action;
        }
        private void FindConflicts()
        {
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
                    // The tree is loaded before FindFolderConflicts reads the folder's Files and
                    // SubDirectories.
                    QueuedTransfers.LoadTree(source as ICloudFolder);
                    FindFolderConflicts(targetFolder, source as ICloudFolder);
                }
            }
        }
        private void FindFolderConflicts(string parentPath, ICloudFolder cloudFolder)
        {
            // Any exception during the walk drops the rest of this branch without a report;
            // conflicts added before it stay in the list.
            try
            {
                string folderpath = Path.Combine(parentPath, cloudFolder.Name);
                // If the local folder does not exist, nothing beneath it can clash, so the whole
                // branch is skipped.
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
                // Each subfolder is matched against the same-named local subfolder, so cloud
                // a/b/c.txt is checked as targetFolder/a/b/c.txt.
                foreach (var folder in cloudFolder.SubDirectories)
                {
                    FindFolderConflicts(folderpath, folder);
                }
            }
            catch 
            { }
        }
        /// <summary>
        /// The count includes the conflict being shown, so the apply-to-all text appears only when
        /// at least one other conflict is still open.
        /// </summary>
        private int CountUnresolved()
        {
            int count = 0;
            foreach (ConflictItem iconflict in conflicts)
            {
                if (iconflict.Action == ConflictOptions.NotSelected)
                    count++;
            }
            return count;
        }
        /// <summary>
        /// Items are matched by reference. An item with no recorded clash returns NoConflict, as
        /// does one nested in a folder that was skipped.
        /// </summary>
        public ConflictOptions ResolveConflict(ICloudItem item)
        {
            // The lock serialises the one-time scan and the dialog, so concurrent callers neither
            // scan twice nor open two prompts.
            lock (this)
            {
                if (conflicts == null)
                {
                    FindConflicts();
                }
                foreach (ConflictItem iconflict in conflicts)
                {
                    if (iconflict.Item == item)
                    {
                        if (defaultAction != ConflictOptions.NotSelected)
                        {
                            iconflict.Action = defaultAction;
                        }
                        if (iconflict.Action != ConflictOptions.NotSelected)
                        {
                            return iconflict.Action;
                        }
                        // If showing the dialog throws, it is shown again with emulate set to
                        // true, which turns on cTaskDialog.ForceEmulationMode.
                        try
                        {
                            Utils.RunOnUIThread(new MethodInvoker(delegate { ShowConflictDialog(iconflict, false); }));
                        }
                        catch
                        {
                            Utils.RunOnUIThread(new MethodInvoker(delegate { ShowConflictDialog(iconflict, true); }));
                        }
                        // A dialog result outside 0, 1, 2 and -1 leaves the action as NotSelected,
                        // and that value is returned as is.
                        return iconflict.Action;
                    }
                }
                return ConflictOptions.NoConflict;
            }
        }
        private void ShowConflictDialog(ConflictItem conflict, bool emulate)
        {
            var lang = Localizer.GetInstance();
            FileInfo localfile = new FileInfo(Path.Combine(conflict.LocalFolder, conflict.Item.Name));

            string bigger1 = "";
            string bigger2 = "";
            string newer1 = "";
            string newer2 = "";
            // The size tag goes on the larger side. For example, a 2 MB cloud file against a 1 MB
            // local file tags the cloud text, and equal sizes tag neither side. Dates are tagged
            // the same way.
            if (conflict.Item.Size > localfile.Length)
            {
                bigger1 = " (" + lang.Translate("BIGGER") + ")";
            }
            else if (conflict.Item.Size < localfile.Length)
            {
                bigger2 = " (" + lang.Translate("BIGGER") + ")";
            }
            if (conflict.Item.UpdatedTime > localfile.LastWriteTime)
            {
                newer1 = " (" + lang.Translate("NEWER") + ")";
            }
            else if (conflict.Item.UpdatedTime < localfile.LastWriteTime)
            {
                newer2 = " (" + lang.Translate("NEWER") + ")";
            }
            string str1 = conflict.Item.Name + "\n" + conflict.Item.FullPath + "\n" + lang.Translate("FILESIZE") + ": " + AppInfo.FormatSize(conflict.Item.Size) + bigger1 + "\n" + lang.Translate("FILEDATE") + ": " + conflict.Item.UpdatedTime.ToString() + newer1;
            string str2 = localfile.Name + "\n" + localfile.Directory.FullName + "\n" + lang.Translate("FILESIZE") + ": " + AppInfo.FormatSize(localfile.Length) + bigger2 + "\n" + lang.Translate("FILEDATE") + ": " + localfile.LastWriteTime.ToString() + newer2;
            // The rename option shows the unique name that QueuedTransfers proposes for the local
            // path.
            string copyas = Path.GetFileName(QueuedTransfers.GetUniqueFileName(localfile.FullName));
            cTaskDialog.ForceEmulationMode = emulate;
            // The button texts are joined with "|" in the order replace, skip, rename, so results
            // 0, 1 and 2 map to those actions below.
            int r = cTaskDialog.ShowCommandBox(Form.ActiveForm, lang.Translate("COPYFILE"), lang.Translate("ALREADYCONTAINS"), lang.Translate("CLICKKEEP"), "", "", (CountUnresolved() > 1 ? lang.TranslateFormat("DOACTIONFORALL", CountUnresolved().ToString()) : ""), lang.Translate("COPYANDREPLACE") + "\n" + str1 + "|" + lang.Translate("DONTCOPY") + "\n" + str2 + "|" + lang.Translate("COPYKEEP") + "\n" + lang.TranslateFormat("COPYRENAMETO", copyas), true, eSysIcons.None, eSysIcons.Warning);
            if (r == 0)
            {
                conflict.Action = ConflictOptions.Overwrite;
            }
            else if (r == 1 || r == -1)
            {
                conflict.Action = ConflictOptions.Skip;
            }
            else if (r == 2)
            {
                conflict.Action = ConflictOptions.Rename;
            }
            // When apply-to-all is ticked, only conflicts that are still NotSelected take this
            // action; earlier choices are kept.
            if (cTaskDialog.VerificationChecked)
            {
                foreach (ConflictItem iconflict in conflicts)
                {
                    if (iconflict.Action == ConflictOptions.NotSelected)
                    {
                        iconflict.Action = conflict.Action;
                    }
                }
            }
        }
    }
}
