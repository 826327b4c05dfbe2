/*
 * Runs the console move command. It resolves the named cloud, the item at the source path and the
 * destination folder, then moves the item while the loading indicator is shown. A missing
 * destination folder is created first, so "move c /a.txt /New" with no /New folder tries
 * CreateFolder("/New") before moving. Any exception from the move or the exit-code steps hides the
 * indicator and returns PARAMETERERROR; success returns ConsoleOutput's exit code. Any missing or
 * empty argument prints usage text and returns Unknown.
 */
using CloudClient;
using CloudClient.Model;

namespace CloudMoveCommand
{
    class MoveCommand
    {
        public static string Description = "Moves a file or a folder to another location in a cloud server.";
        public static string CommandName = "move";

        public static CommandResult MoveItem(string param0, string param1, string param2)
        {
            CommandResult result = CommandResult.Unknown;
            if (!string.IsNullOrEmpty(param1) && !string.IsNullOrEmpty(param0) && !string.IsNullOrEmpty(param2))
            {
                AccountLink cloudManager = ConsoleOutput.GetCloudByName(param0);
                if (cloudManager == null)
                    return CommandResult.PARAMETERERROR;

                ICloudItem item = cloudManager.GetCloudItemFromPath(param1);
                if (item == null)
                {
                    ConsoleOutput.Error("Path not found {0}", param1);
                    return CommandResult.PARAMETERERROR;
                }

                ICloudFolder folder = cloudManager.GetFolderByPath(param2);
                if (folder == null)                
                    folder = cloudManager.CreateFolder(param2);
                
                // This is reached only when the folder lookup failed and CreateFolder also
                // returned null.
                if (folder == null)
                {
                    ConsoleOutput.Error("Could not find or create the destination folder {0}", param2);
                    return CommandResult.PARAMETERERROR;
                }

                AccountLookup.GetInstance().ShowLoading();
                try
                {
                    cloudManager.Move(item, folder);
          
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

                ConsoleOutput.Write(ConsoleOutput.ModeName + " move cloud path destinationPath [/O | /R | /S]", false);
                ConsoleOutput.Write("\tcloud\t" + ConsoleOutput.CloudName, false);
                ConsoleOutput.Write("\tpath\tPath to the source file or folder to move", false);
                ConsoleOutput.Write("\tdestinationPath\tFolder where the file or folder will be moved", false);
            }

            return result;
        }
    }
}
