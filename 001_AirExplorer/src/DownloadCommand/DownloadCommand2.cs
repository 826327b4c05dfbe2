/*
 * Runs the download console command. When cloud, path and destinationPath are all non-empty, it
 * resolves the cloud session and the source item, converts the optional overwrite flag to a
 * ConflictPolicy and passes the item to CloudSession.ffv6Sn4siI. Otherwise it prints usage text,
 * including the /O, /R and /S flags.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;

namespace DownloadCommand
{
    class DownloadCommand2
    {
        public static String Description = "Downloads a file or a folder to a local folder.";
        public static String Name = "download";

        public static void Execute(String cloud, String path, String destinationPath, String overwriteFlag)
        {
            if (!String.IsNullOrEmpty(path) && !String.IsNullOrEmpty(cloud) && !String.IsNullOrEmpty(destinationPath))
            {
                // A null session ends the command silently, and a missing source item prints a
                // message. destinationPath is passed on without being checked here.
                txKmydi0PK0spo4iRrU.CloudSession mgr = crFC9rdENMXS5XeOvV.CloudContext.FBxkeEkTq(cloud);
                if (mgr == null)
                {
                    return;
                }
                CloudClient.Model.ICloudItem srcItem = mgr.jaf6OgLmi9(path);
                if (srcItem == null)
                {
                    System.Console.WriteLine("Source path not found {0}", path);
                    return;
                }
                o7NkeopNa0eZUqtLoCZ.AppContext.Jc7rlpcmjO().M0lr1Btc28();
                // overwriteFlag is not among the required arguments, so it may be null or empty
                // here. sRR0Yv2Tw receives it as given.
                fo6Xnh0NNxCgw1ceLQI.ConflictPolicy overwrite = crFC9rdENMXS5XeOvV.CloudContext.sRR0Yv2Tw(overwriteFlag);
                // The item goes in as a one-element list, with the destination path, false and the
                // policy. The call sits between the same M0lr1Btc28 and
                // MedXumchW/ffxrr2ZqGY(false) calls that the copy command uses.
                txKmydi0PK0spo4iRrU.CloudSession.ffv6Sn4siI(new List<ICloudItem> { srcItem }, destinationPath, false, overwrite);
                crFC9rdENMXS5XeOvV.CloudContext.MedXumchW();
                o7NkeopNa0eZUqtLoCZ.AppContext.Jc7rlpcmjO().ffxrr2ZqGY(false);
            }
            else
            {
                System.Console.WriteLine(Description);
                System.Console.WriteLine(crFC9rdENMXS5XeOvV.CloudContext.uvG2Ul5EE + " download cloud path destinationPath [/O | /R | /S]");
                System.Console.WriteLine("\tcloud\tSource " + crFC9rdENMXS5XeOvV.CloudContext.CxyHC2aNw);
                System.Console.WriteLine("\tpath\tPath to the source folder or file in the cloud");
                System.Console.WriteLine("\tdestinationPath\tPath to a folder where the file(s) will be downloaded, , if the path is not found it will be created");
                System.Console.WriteLine("\t/O\t overwrite if the file exists, default");
                System.Console.WriteLine("\t/R\t rename if the file exists");
                System.Console.WriteLine("\t/S\t skip if the file exists");
            }
        }
    }
}
