/*
 * Runs the console delete command. When both the cloud name and the path are given, it resolves
 * the cloud and the item, shows the loading indicator, deletes the item, and takes the result from
 * ConsoleOutput's exit code. When either is missing or empty, it prints usage text and returns
 * Unknown.
 */
namespace CloudDeleteCommand
{
    class DeleteCommand
    {
        public static string Description = "Deletes a file or a folder in a cloud server.";
        public static string CommandName = "delete";

        public static CommandResult DeleteItem(string param0, string param1)
        {
            CommandResult result = CommandResult.Unknown;
            if (!string.IsNullOrEmpty(param1) && !string.IsNullOrEmpty(param0))
            {
                AccountLink cloudManager = ConsoleOutput.GetCloudByName(param0);
                // An unknown cloud returns before ShowLoading, so nothing needs hiding on this
                // path.
                if (cloudManager == null)
                    return CommandResult.PARAMETERERROR;

                var item = cloudManager.GetCloudItemFromPath(param1);
                if (item == null)
                {
                    ConsoleOutput.Error("Path not found {0}", param1);
                    return CommandResult.PARAMETERERROR;
                }

                AccountLookup.GetInstance().ShowLoading();
                cloudManager.DeleteItems(new[] { item });

                // The returned code comes from GetExitCode, called after ClosingShell; DeleteItems
                // itself yields no value here.
                ConsoleOutput.ClosingShell();
                result = ConsoleOutput.GetExitCode();

                AccountLookup.GetInstance().HideLoading(false);
            }
            else
            {
                // Help info
                ConsoleOutput.Write(Description, false);

                ConsoleOutput.Write(ConsoleOutput.ModeName + " delete cloud path", false);
                ConsoleOutput.Write("\tcloud\t" + ConsoleOutput.CloudName, false);
                ConsoleOutput.Write("\tpath\tPath to the source file or folder to delete", false);
            }

            return result;
        }
    }
}
