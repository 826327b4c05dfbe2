/*
 * Finds name clashes between items being copied and what already exists in a destination cloud
 * folder, then asks the user how to resolve each clash. CopyDirContext builds its list of
 * CopyContext entries on the first GetAction call. It checks files directly against the
 * destination and recurses into source folders whose names already exist there. Each GetAction
 * call finds the item's entry and, if it is still Undecided, shows a task dialog whose answer may
 * be applied to every remaining undecided entry. RenameContext holds a new name and a destination,
 * with an action that starts Undecided.
 */
namespace AirExplorer.Operations
{
    using CloudClient.Client;
    using CloudClient.Exceptions;
    using CloudClient.Model;
    using CloudClient.Providers;
    using Microsoft.Win32;
    using PSTaskDialog;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;

/// <summary>
/// One clash: a source item and the destination folder already holding a file of the same name,
/// plus the user's choice, which starts Undecided.
/// </summary>
internal class CopyContext {
    public ICloudItem Source;

    public ICloudFolder DestinationFolder;
    public CopyAction Action;

    public CopyContext(ICloudFolder destinationFolder, ICloudItem source) {
        AirExplorer.Runtime.Initializer.EnsureInitialized();
        Source = source;
        DestinationFolder = destinationFolder;
        Action = CopyAction.Undecided;
    }

}

internal class CopyDirContext {
    private List<CopyContext> _conflicts;

    private ICloudFolder _destinationFolder;

    private List<ICloudItem> _sources;

    public CopyDirContext(ICloudFolder destinationFolder, List<ICloudItem> sources) {
        AirExplorer.Runtime.Initializer.EnsureInitialized();
        _destinationFolder = destinationFolder;
        _sources = sources;
    }

    /// <summary>
    /// Files clash only when a same-named file sits directly in the destination; folders are handed
    /// to the recursive walk instead.
    /// </summary>
    private void BuildConflicts() {
        _conflicts = new List<CopyContext>();

        foreach (ICloudItem item in _sources)
            if (item is ICloudFile) {
                string name = item.Name;
                if (_destinationFolder.GetFileByName(name) != null) {
                    var context = new CopyContext(_destinationFolder, item);
                    _conflicts.Add(context);
                }
            } else if (item is ICloudFolder) {
                CollectFolderConflicts(_destinationFolder, item as ICloudFolder);
            }

    }

    /// <summary>
    /// Looks up the folder matching sourceFolder by name under destinationParent, refreshing when
    /// SubDirectories is null so the lookup sees current contents. If no match exists, nothing
    /// below it can clash. Any exception discards the partial list so the next GetAction call
    /// rebuilds it, then rethrows.
    /// </summary>
    private void CollectFolderConflicts(ICloudFolder destinationParent, ICloudFolder sourceFolder) {
        try {
            if (destinationParent.SubDirectories == null) {
                destinationParent.Refresh();
            }
            ICloudFolder destinationFolder = destinationParent.GetSubfolderByName(sourceFolder.Name);
            if (destinationFolder == null) {
                return;
            }
            if (destinationFolder.SubDirectories == null) {
                destinationFolder.Refresh();
            }

            foreach (ICloudFile file in sourceFolder.Files)
                if (destinationFolder.GetFileByName(file.Name) != null) {
                    var context = new CopyContext(destinationFolder, file);
                    _conflicts.Add(context);
                }

            foreach (ICloudFolder subFolder in sourceFolder.SubDirectories)
                CollectFolderConflicts(destinationParent.GetSubfolderByName(sourceFolder.Name), subFolder);

        } catch {
            _conflicts = null;
            throw;
        }
    }

    /// <summary>
    /// Feeds the "do this for all" label; the count includes the entry currently being asked about.
    /// </summary>
    private int CountUndecided() {
        int count = 0;
        foreach (CopyContext context in _conflicts)
            if (context.Action == CopyAction.Undecided) {
                count++;
            }
        return count;
    }

    /// <summary>
    /// The lock keeps the one-time build and any prompting to one thread at a time. Entries are
    /// matched by reference, not by name.
    /// </summary>
    public CopyAction GetAction(ICloudItem item) {
        lock (this) {
            if (_conflicts == null) {
                BuildConflicts();
            }
            foreach (CopyContext context in _conflicts) {
                if (context.Source != item) {
                    continue;
                }
                // This may be a choice copied from an earlier "do this for all" answer, in which
                // case no dialog appears.
                if (context.Action != CopyAction.Undecided) {
                    return context.Action;
                }
                try {
                    AskUser(context, false);
                } catch {
                    AskUser(context, true);
                }
                return context.Action;
            }
            // Items without an entry return NoConflict, including anything inside a folder the
            // destination lacks.
            return CopyAction.NoConflict;
        }
    }

    private void AskUser(CopyContext context, bool forceEmulation) {
        CloudClient.Model.ICloudFile existFile = context.DestinationFolder.GetFileByName(context.Source.Name);

        string sizeBigger = "";
        string sizeSmaller = "";
        string dateNewer = "";
        string dateOlder = "";

        // Tags whichever side is larger; for example, a 10 KB source against a 4 KB file puts the
        // tag on the source text. Equal sizes add no tag, and the dates are handled the same way.
        if (context.Source.Size > existFile.Size) {
            sizeBigger = " (" + Localization.GetInstance().GetString("BIGGER") + ")";
        } else if (context.Source.Size < existFile.Size) {
            sizeSmaller = " (" + Localization.GetInstance().GetString("BIGGER") + ")";
        }

        if (context.Source.UpdatedTime > existFile.UpdatedTime) {
            dateNewer = " (" + Localization.GetInstance().GetString("NEWER") + ")";
        } else if (context.Source.UpdatedTime < existFile.UpdatedTime) {
            dateOlder = " (" + Localization.GetInstance().GetString("NEWER") + ")";
        }

        string sourceItemInformation = context.Source.Name + "\n" + context.Source.FullPath + "\n" + Localization.GetInstance().GetString("FILESIZE") + ": " + FileUtils.FormatSize(context.Source.Size) + sizeBigger + "\n" + Localization.GetInstance().GetString("FILEDATE") + ": " + context.Source.UpdatedTime + dateNewer;
        string destinationItemInformation = existFile.Name + "\n" + existFile.FullPath + "\n" + Localization.GetInstance().GetString("FILESIZE") + ": " + FileUtils.FormatSize(existFile.Size) + sizeSmaller + "\n" + Localization.GetInstance().GetString("FILEDATE") + ": " + existFile.UpdatedTime + dateOlder;

        // The free name offered by the third option, shown to the user before any rename happens.
        string existNameRename = FileUtils.GetAvailableName(context.DestinationFolder, context.Source.Name);

        cTaskDialog.ForceEmulationMode = forceEmulation;

        string title = Localization.GetInstance().GetString("COPYFILE");
        string instructionText = Localization.GetInstance().GetString("ALREADYCONTAINS");
        string content = Localization.GetInstance().GetString("CLICKKEEP");
        string footer = "";
        string verificationLabel = "";
        // With 3 undecided entries, the checkbox label is formatted with "3"; with one or none,
        // the label is left empty.
        string verificationLabelContent = (CountUndecided() <= 1) ? "" : Localization.GetInstance().Format("DOACTIONFORALL", CountUndecided().ToString());

        // Options are separated by "|", each a heading followed by details after "\n"; the result
        // is the index of the chosen option.
        int result = cTaskDialog.ShowCommandBox(title, instructionText, content, footer, verificationLabel, verificationLabelContent, Localization.GetInstance().GetString("COPYANDREPLACE") + "\n" + sourceItemInformation + "|" + Localization.GetInstance().GetString("DONTCOPY") + "\n" + destinationItemInformation + "|" + Localization.GetInstance().GetString("COPYKEEP") + "\n" + Localization.GetInstance().Format("COPYRENAMETO", existNameRename), true, (eSysIcons)4, (eSysIcons)2);

        switch (result) {
            case 0:
                context.Action = CopyAction.Replace;
                break;
            case 1:
            // -1 is handled like "don't copy". Any other value not listed leaves the action
            // Undecided.
            case -1:
                context.Action = CopyAction.Skip;
                break;
            case 2:
                context.Action = CopyAction.Rename;
                break;
        }
        // A ticked checkbox copies this choice onto every still-undecided entry, so later
        // GetAction calls return without prompting.
        if (!cTaskDialog.VerificationChecked) return;

        foreach (CopyContext compareItem in _conflicts)
            if (compareItem.Action == CopyAction.Undecided) {
                compareItem.Action = context.Action;
            }
    }
}

/// <summary>
/// Holds a target name and folder together with an action that starts Undecided, in the same shape
/// as CopyContext.
/// </summary>
internal class RenameContext {
    public string NewName;
    public CloudClient.Model.ICloudFolder DestinationFolder;
    public CopyAction Action;

    public RenameContext(CloudClient.Model.ICloudFolder destinationFolder, string newName) {
        AirExplorer.Runtime.Initializer.EnsureInitialized();
        NewName = newName;
        DestinationFolder = destinationFolder;
        Action = CopyAction.Undecided;
    }

}
}
