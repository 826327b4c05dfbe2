/*
 * Runs the copy console command. When cloud, path and destinationPath are all non-empty, it
 * resolves a session for the cloud, then the source item and the destination folder, and copies
 * between them. Otherwise it prints usage text.
 */
using System;

namespace CopyCommand
{
    class CopyCommand2
    {
        public static String Description = "Copies a file or a folder to another location in a cloud server.";
        public static String Name = "copy";

        public static void Execute(String cloud, String path, String destinationPath)
        {
            if (!String.IsNullOrEmpty(path) && !String.IsNullOrEmpty(cloud) && !String.IsNullOrEmpty(destinationPath))
            {
                // A null session ends the command without any message.
                txKmydi0PK0spo4iRrU.CloudSession mgr = crFC9rdENMXS5XeOvV.CloudContext.FBxkeEkTq(cloud);
                if (mgr == null)
                {
                    return;
                }
                CloudClient.Model.ICloudItem srcItem = mgr.jaf6OgLmi9(path);
                if (srcItem == null)
                {
                    System.Console.WriteLine("Path not found {0}", path);
                    return;
                }
                // When yZC68qNea6 finds no folder, WhY6e4IKMf is tried with the same path. The
                // command is abandoned only if both return null.
                CloudClient.Model.ICloudFolder dstFolder = mgr.yZC68qNea6(destinationPath);
                if (dstFolder == null)
                {
                    dstFolder = mgr.WhY6e4IKMf(destinationPath);
                }
                if (dstFolder == null)
                {
                    System.Console.WriteLine("Could not find or create the destination folder {0}", destinationPath);
                    return;
                }
                // The copy is bracketed by M0lr1Btc28 before it and by MedXumchW and
                // ffxrr2ZqGY(false) after it. DownloadCommand2 uses the same order.
                o7NkeopNa0eZUqtLoCZ.AppContext.Jc7rlpcmjO().M0lr1Btc28();
                mgr.sm56cS9BWN(srcItem, dstFolder);
                crFC9rdENMXS5XeOvV.CloudContext.MedXumchW();
                o7NkeopNa0eZUqtLoCZ.AppContext.Jc7rlpcmjO().ffxrr2ZqGY(false);
            }
            else
            {
                System.Console.WriteLine(Description);
                System.Console.WriteLine(crFC9rdENMXS5XeOvV.CloudContext.uvG2Ul5EE + " copy cloud path destinationPath [/O | /R | /S]");
                System.Console.WriteLine("\tcloud\t" + crFC9rdENMXS5XeOvV.CloudContext.CxyHC2aNw);
                System.Console.WriteLine("\tpath\tPath to the source file or folder to copy");
                System.Console.WriteLine("\tdestinationPath\tFolder where the file or folder will be copied");
            }
        }
    }
}
