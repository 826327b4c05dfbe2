/*
 * Handles the mkdir command: after both arguments pass the non-empty check, it resolves the cloud
 * account, refuses a path that FindFolder already finds, and otherwise asks CreateNewFolder to
 * make it, treating a null return as failure. An unknown cloud or existing folder returns Error
 * early; missing arguments print usage and return Success.
 */
using CloudClient.Model;

namespace FolderCreation
{
    internal class MakeDirectoryCommand
    {
        public static string CreateDescription = "Creates a new folder in a cloud server.";
        public static string CreateVerb = "mkdir";

        public static ExitCodes.CommandResult CreateFolder( string CloudName, string Path )
        {
            ExitCodes.CommandResult result = ExitCodes.CommandResult.Success;
            if (!string.IsNullOrEmpty(Path) && !string.IsNullOrEmpty(CloudName))
            {
                CloudApi.AccountInfo cloud = Shell.ConsoleOutput.GetCloud(CloudName);
                if (cloud == null)
                {
                    return ExitCodes.CommandResult.Error;
                }

                // Checking first means an existing folder is reported as such instead of reaching
                // CreateNewFolder.
                if (cloud.FindFolder(Path) != null)
                {
                    Shell.ConsoleOutput.Print("Folder already exists", false);
                    return ExitCodes.CommandResult.Error;
                }

                if (cloud.CreateNewFolder(Path) != null)
                    Shell.ConsoleOutput.Print("Folder created", false);
                else
                {
                    Shell.ConsoleOutput.Print("Folder could not be created", false);
                    result = ExitCodes.CommandResult.Error;
                }
            }
            else
            {
                Shell.ConsoleOutput.Print(CreateDescription, false);
                Shell.ConsoleOutput.Print(Shell.ConsoleOutput.RequiredParams + " mkdir cloud path", false);
                Shell.ConsoleOutput.Print("\tcloud\t" + Shell.ConsoleOutput.CloudParameter, false);
                Shell.ConsoleOutput.Print("\tpath\tFull path that will be created", false);
            }

            return result;
        }


    }
}
