/*
 * Decides, for each local path being uploaded to a cloud folder, whether it clashes with an
 * existing remote file and what to do about it. The first GetAction call builds the conflict list
 * once: source files whose name already exists in the target folder, and, for source folders,
 * files already present in the matching remote subfolder tree. Each lookup then returns the stored
 * action, the constructor's default, or the user's answer from a task dialog whose checkbox can
 * settle every open conflict at once. The target folder must be set before the first GetAction.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRIZO
{
    class UploadConflictResolver
    {

        private List<UploadConflict> conflicts;
        private CloudClient.Model.ICloudFolder targetFolder;
        private List<string> sourcePaths;
        private string targetPath;
        /// <summary>
        /// NotSelected means no default, so unresolved conflicts are put to the user.
        /// </summary>
        private CloudClient.ConflictOptions defaultAction;

        /// <summary>A default action other than NotSelected is applied to every conflict without asking (the command line's switch).</summary>
        public UploadConflictResolver(CloudClient.Model.ICloudFolder folder, List<string> sources, CloudClient.ConflictOptions action = CloudClient.ConflictOptions.NotSelected)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();

            targetFolder = folder;
            sourcePaths = sources;
            defaultAction = action;
        }

        public UploadConflictResolver(string path)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();

            targetPath = path;
            sourcePaths = new List<string>();
        }

        public void AddSource(string source)
        {
            sourcePaths.Add(source);
        }

        public void SetTargetFolder(CloudClient.Model.ICloudFolder folder)
        {
            // Only the first folder set sticks; later calls are ignored once one is present.
            if (targetFolder == null)
            {
                targetFolder = folder;
            }
        }

        private void BuildConflicts()
        {
            // Built once, from the sources known at that moment; sources added after the first
            // GetAction are never checked.
            conflicts = new List<UploadConflict>();
            foreach (string source in sourcePaths)
            {
                // Anything that is not an existing directory, including a path that no longer
                // exists, is treated as a file and matched by name in the target folder only.
                if (!Directory.Exists(source))
                {
                    var fileName = System.IO.Path.GetFileName(source);
                    if (targetFolder.GetFileByName(fileName) != null)
                    {
                        UploadConflict conflict = new UploadConflict(targetFolder, source);
                        conflicts.Add(conflict);
                    }
                }
                else
                {
                    if (Directory.Exists(source))
                        AddFolderConflicts(targetFolder, source);
                }

            }
        }

        private void AddFolderConflicts(CloudClient.Model.ICloudFolder parent, string localPath)
        {
            // Any exception ends this branch silently; conflicts already added from it stay in the
            // list.
            try
            {
                DirectoryInfo localDir = new DirectoryInfo(localPath);
                // The listing is refreshed only while SubDirectories is still null, before the
                // subfolder is looked up by name.
                if (parent.SubDirectories == null)
                    parent.Refresh();

                CloudClient.Model.ICloudFolder remoteDir = parent.GetSubfolderByName(localDir.Name);
                // No remote folder of the same name means nothing inside can clash, so the whole
                // local branch is skipped.
                if (remoteDir == null)
                    return;
                if (remoteDir.SubDirectories == null)
                    remoteDir.Refresh();
                UploadConflict conflict;
                foreach (FileInfo file in localDir.GetFiles())
                {
                    if (remoteDir.GetFileByName(file.Name) != null)
                    {
                        conflict = new UploadConflict(remoteDir, file.FullName);
                        conflicts.Add(conflict);
                    }
                }
                foreach (DirectoryInfo subDir in localDir.GetDirectories())
                {
                    // This looks up the same remote folder as remoteDir again; each local
                    // subfolder is then matched by name inside it on the next level.
                    AddFolderConflicts(parent.GetSubfolderByName(localDir.Name), subDir.FullName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The conflict being asked about is still NotSelected and is counted too, so the "for all"
        /// text appears only when this exceeds 1.
        /// </summary>
        private int CountUnresolved()
        {
            int count = 0;
            foreach (UploadConflict conflict in conflicts)
            {
                if (conflict.Action == CloudClient.ConflictOptions.NotSelected)
                    count++;
            }
            return count;
        }

        public CloudClient.ConflictOptions GetAction(string path)
        {
            // Calls are serialized on this instance, so the list is built once and only one prompt
            // is open at a time.
            lock (this)
            {
                if (conflicts == null)
                {
                    BuildConflicts();
                }

                foreach (UploadConflict conflict in conflicts)
                {
                    // Paths are compared as exact strings, so callers must pass the same form as
                    // the source paths or the files found under them.
                    if (conflict.LocalPath == path)
                    {
                        if (conflict.Action == CloudClient.ConflictOptions.NotSelected && defaultAction != CloudClient.ConflictOptions.NotSelected)
                        {
                            // The default is written into the conflict, so later calls for the
                            // same path return it directly.
                            conflict.Action = defaultAction;
                        }
                        if (conflict.Action == CloudClient.ConflictOptions.NotSelected)
                        {
                            try
                            {
                                AskUser(conflict, false);
                            }
                            catch (Exception)
                            {
                                // If the dialog throws, it is shown once more in emulation mode;
                                // an exception from that retry leaves GetAction.
                                AskUser(conflict, true);
                            }
                        }
                        return conflict.Action;
                    }
                }
                // Paths absent from the list, such as source folders themselves, get NoConflict.
                return CloudClient.ConflictOptions.NoConflict;
            }
        }

        private void AskUser(UploadConflict conflict, bool forceEmulation)
        {
            FileInfo localFile = new FileInfo(conflict.LocalPath);
            CloudClient.Model.ICloudFile remoteFile = conflict.Folder.GetFileByName(localFile.Name);
            string localBigger = "";
            string remoteBigger = "";
            string localNewer = "";
            string remoteNewer = "";
            // Only the larger and the newer side get a marker; e.g. a 10-byte local file against a
            // 12-byte remote file marks the remote side BIGGER, and equal sizes mark neither.
            if (localFile.Length > remoteFile.Size)
                localBigger = " (" + Localization2.Localizer.GetInstance().Translate("BIGGER") + ")";
            else if (localFile.Length < remoteFile.Size)
                remoteBigger = " (" + Localization2.Localizer.GetInstance().Translate("BIGGER") + ")";
            if (localFile.LastWriteTime > remoteFile.UpdatedTime)
                localNewer = " (" + Localization2.Localizer.GetInstance().Translate("NEWER") + ")";
            else if (localFile.LastWriteTime < remoteFile.UpdatedTime)
                remoteNewer = " (" + Localization2.Localizer.GetInstance().Translate("NEWER") + ")";
            string localDetails = localFile.Name + "\n" + localFile.FullName + "\n" + Localization2.Localizer.GetInstance().Translate("FILESIZE") + ": " + AppInfo.FormatSize(localFile.Length) + localBigger + "\n" + Localization2.Localizer.GetInstance().Translate("FILEDATE") + ": " + localFile.LastWriteTime + localNewer;
            string remoteDetails = remoteFile.Name + "\n" + remoteFile.FullPath + "\n" + Localization2.Localizer.GetInstance().Translate("FILESIZE") + ": " + AppInfo.FormatSize(remoteFile.Size) + remoteBigger + "\n" + Localization2.Localizer.GetInstance().Translate("FILEDATE") + ": " + remoteFile.UpdatedTime + remoteNewer;
            // Used only in the dialog text; the conflict stores just the Rename action, not this
            // name.
            string newName = AirExplorer.Core.QueuedTransfers.GetUniqueName(conflict.Folder, localFile.Name);
            // The emulation flag is static on the dialog class, so it is set before every prompt.
            PSTaskDialog.cTaskDialog.ForceEmulationMode = forceEmulation;
            int choice = PSTaskDialog.cTaskDialog.ShowCommandBox(
                Localization2.Localizer.GetInstance().Translate("COPYFILE"),
                Localization2.Localizer.GetInstance().Translate("ALREADYCONTAINS"),
                Localization2.Localizer.GetInstance().Translate("CLICKKEEP"),
                "",
                "",
                CountUnresolved() <= 1 ? "" : Localization2.Localizer.GetInstance().TranslateFormat("DOACTIONFORALL", new Object[] { CountUnresolved().ToString() }),
                Localization2.Localizer.GetInstance().Translate("COPYANDREPLACE") + "\n" + localDetails + "|" + Localization2.Localizer.GetInstance().Translate("DONTCOPY") + "\n" + remoteDetails + "|" + Localization2.Localizer.GetInstance().Translate("COPYKEEP") + "\n" + Localization2.Localizer.GetInstance().TranslateFormat("COPYRENAMETO", new Object[] { newName }),
                true,
                (PSTaskDialog.eSysIcons)4,
                PSTaskDialog.eSysIcons.Warning
                );
            // Choices map by order: 0 replace, 1 don't copy, 2 keep both; -1 is also skip, and any
            // other value leaves the conflict NotSelected, which GetAction then returns.
            switch (choice)
            {
                case 0:
                    conflict.Action = CloudClient.ConflictOptions.Overwrite;
                    break;
                case -1:
                case 1:
                    conflict.Action = CloudClient.ConflictOptions.Skip;
                    break;
                case 2:
                    conflict.Action = CloudClient.ConflictOptions.Rename;
                    break;
            }
            // With the checkbox ticked, the chosen action is copied to every conflict still
            // NotSelected, so their later GetAction calls return without prompting.
            if (PSTaskDialog.cTaskDialog.VerificationChecked)
            {
                foreach (UploadConflict other in conflicts)
                {
                    if (other.Action == CloudClient.ConflictOptions.NotSelected)
                        other.Action = conflict.Action;
                }
            }
        }

    }
}
