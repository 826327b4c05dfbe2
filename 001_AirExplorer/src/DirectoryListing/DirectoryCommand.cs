/*
 * Handles the dir command by resolving a named cloud account, looking up a folder by its full
 * path, refreshing it, and printing one row per subfolder and then one per file as a table. Each
 * row holds the local-time update stamp, a size column and the name. An unknown cloud, a path that
 * is not found, or a failed refresh returns Error. Missing arguments print usage text instead and
 * leave the result at Success.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;

namespace DirectoryListing
{
    internal class DirectoryCommand
    {
        public static string ListDescription = "Lists all the files and folders in a cloud server folder.";
        public static string ListVerb = "dir";

        public static ExitCodes.CommandResult DoDirCommand( string CloudName, string Path )
        {
            ExitCodes.CommandResult result = ExitCodes.CommandResult.Success;
            // Both arguments must be non-empty; otherwise control falls to the usage block and no
            // cloud is contacted.
            if (!string.IsNullOrEmpty(Path) && !string.IsNullOrEmpty(CloudName))
            {
                CloudApi.AccountInfo cloud = Shell.ConsoleOutput.GetCloud(CloudName);
                // A null account yields Error with no message printed by this method.
                if (cloud != null)
                {
                    ICloudFolder folder = cloud.GetFolder(Path);
                    if (folder != null)
                    {
                        try
                        {
                            // Refresh loads current contents before SubDirectories and Files are
                            // read; its exceptions, and any thrown while enumerating, land in the
                            // catch below.
                            folder.Refresh();

                            List<string[]> tableItems = new List<string[]>();
                            // Folders are added before files, so they are printed first.
                            foreach (ICloudFolder item in folder.SubDirectories)
                            {
                                // Folder rows put <DIR> in the size column so every row keeps
                                // three columns.
                                string[] tableItem = { item.UpdatedTime.ToLocalTime().ToString(), "<DIR>", item.Name };
                                tableItems.Add(tableItem);
                            }
                            foreach (ICloudFile item in folder.Files)
                            {
                                string[] tableItem = { item.UpdatedTime.ToLocalTime().ToString(), item.Size.ToString(), item.Name };
                                tableItems.Add(tableItem);
                            }
                            // An empty folder gets a message instead of a table.
                            if (tableItems.Count > 0)
                            {                                
                                Shell.ConsoleOutput.Print(Shell.ConsoleOutput.AddHeader(tableItems, 1), false);                            
                            }
                            else
                            {
                                Shell.ConsoleOutput.Print("Folder is empty", false);
                            }
                        }
                        catch(Exception ex)
                        {
                            result = ExitCodes.CommandResult.Error;
                            Shell.ConsoleOutput.PrintFormat("Folder could not be refreshed, error: {0}", new object[] { ex.Message });

                        }
                    }
                    else
                    {
                        Shell.ConsoleOutput.PrintFormat("Path {0} not found", new object[] { Path });
                        result = ExitCodes.CommandResult.Error;
                    }
                }
                else
                {
                    result = ExitCodes.CommandResult.Error;
                }
            }
            else
            {
                Shell.ConsoleOutput.Print(ListDescription, false);
                Shell.ConsoleOutput.Print(Shell.ConsoleOutput.RequiredParams + " dir cloud path", false);
                Shell.ConsoleOutput.Print("\tcloud\t" + Shell.ConsoleOutput.CloudParameter, false);
                Shell.ConsoleOutput.Print("\tpath\tFull path of the folder that will be listed", false);                
            }

            return result;
        } 
    }
}
