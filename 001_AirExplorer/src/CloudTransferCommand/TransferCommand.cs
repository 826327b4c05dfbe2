/*
 * Runs the console transfer command, copying an item from one named cloud into a folder on
 * another. Lookups run in order: source cloud, source item, destination cloud, destination folder.
 * The first failure returns PARAMETERERROR before the loading indicator is shown. A missing
 * destination folder is created on the destination cloud. The optional fifth argument selects
 * conflict handling and is not part of the required-argument check, so "transfer A /x.txt B
 * /Backup" runs with whatever GetConflictAction returns for an empty or null value.
 */
using System.Collections.Generic;
using System.Linq;
using CloudClient;
using CloudClient.Model;

namespace CloudTransferCommand
{
    class TransferCommand
    {
        public static string Description = "Transfers a file from one cloud to another.";
        public static string CommandName = "transfer";

        public static CommandResult TransferItem(string param0, string param1, string param2,
											string param3, string param4)
        {
            CommandResult result = CommandResult.Unknown;
            // Only the first four arguments are required; if any of them is missing, the command
            // prints usage text and returns Unknown.
            if (!string.IsNullOrEmpty(param1) && !string.IsNullOrEmpty(param0) && 
				!string.IsNullOrEmpty(param2) && !string.IsNullOrEmpty(param3))
            {
                AccountLink manager1 = ConsoleOutput.GetCloudByName(param0);
                if (manager1 == null)
                    return CommandResult.PARAMETERERROR;

                var srcItem = manager1.GetCloudItemFromPath(param1);
                if (srcItem == null)
                {
                    ConsoleOutput.Error("Source path not found {0}", param1);
                    return CommandResult.PARAMETERERROR;
                }

                AccountLink manager2 = ConsoleOutput.GetCloudByName(param2);
                if (manager2 == null)
                    return CommandResult.PARAMETERERROR;

				ICloudFolder dstFolder = manager2.GetFolderByPath(param3);
				if (dstFolder == null)                
                    dstFolder = manager2.CreateFolder(param3);

                if (dstFolder == null)
                {                    
					ConsoleOutput.Error("Could not find or create the destination folder {0}", param3);
                    return CommandResult.PARAMETERERROR;
                }

                AccountLookup.GetInstance().ShowLoading();

                try
                {
                    // This is resolved inside the try, so a failure here also hides the indicator
                    // and returns PARAMETERERROR.
                    ConflictAction dialogAction = ConsoleOutput.GetConflictAction(param4);

                    // The transfer is started from the destination manager, with the source item
                    // wrapped in a one-element list.
                    manager2.Transfer(new List<ICloudItem> { srcItem }, dstFolder, false, dialogAction);
                    
                    ConsoleOutput.ClosingShell();
                    result = ConsoleOutput.GetExitCode();

                    AccountLookup.GetInstance().HideLoading(false);
                }
                catch
                {
                    // HideLoading is repeated here because the try block's own call is skipped
                    // once an exception is thrown.
                    AccountLookup.GetInstance().HideLoading(false);
                    return CommandResult.PARAMETERERROR;
                }
            }
            else
            {
                // Help info
                ConsoleOutput.Write(Description, false);

                ConsoleOutput.Write(ConsoleOutput.ModeName + " transfer sourceCloud sourcePath destinationCloud destinationPath" +
                                        " [/O | /R | /S]", false);
                ConsoleOutput.Write("\tsourceCloud\tSource " + ConsoleOutput.CloudName, false); 
                ConsoleOutput.Write("\tsourcePath\tPath to the source folder or file in the cloud", false);
				ConsoleOutput.Write("\tdestinationCloud\tDestination " + ConsoleOutput.CloudName, false);
                ConsoleOutput.Write("\tdestinationPath\tTarget directory in the destination cloud", false);
                ConsoleOutput.Write("\t/O\t overwrite if the file exists, default", false);
                ConsoleOutput.Write("\t/R\t rename if the file exists", false);
                ConsoleOutput.Write("\t/S\t skip if the file exists", false);
            }

            return result;
        }
    }
}
