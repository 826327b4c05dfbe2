/*
 * Runs the command-line download. It resolves the named cloud account and finds the source item in
 * it. It then starts the kernel and queues that item for download into a local folder, using the
 * conflict mode parsed from the last argument. The exit code comes from the dispatcher once it has
 * collected the outcome. If any of the three required arguments is empty, it prints usage and
 * returns OK.
 */
using AirExplorer.Annotations;
using AirExplorer.Resolver;
using CloudClient;
using CloudClient.CmdLine;
using Renci.Common;
using System.Collections.Generic;

namespace AirExplorer.Listeners
{
    class DownloadCommand
    {
        public static string Name = "download";
        public static string Description = "Downloads a file or a folder to a local folder.";

        /// <summary>
        /// value names the cloud account, pol is the cloud source path, util is the local
        /// destination folder and var12 is the optional /O, /R or /S switch. Only the first three
        /// must be non-empty.
        /// </summary>
        public static CmdError CloneItem(string value, string pol, string util, string var12)
        {
            CmdError result = CmdError.OK;

            if (!string.IsNullOrEmpty(pol) && !string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(util))
            {
                AirExplorer.Core.AccountManager server;
                try
                {
                    // A null account ends the command with ERROR, and nothing is printed here.
                    server = CommandLineDispatcher.CountSpecification(value);
                    if (server == null)
                    {
                        return CmdError.ERROR;
                    }

                    CloudClient.Model.ICloudItem item = server.LoginAuthentication(pol);
                    if (item == null)
                    {
                        CommandLineDispatcher.PushItem("Source path not found {0}", pol);
                        return CmdError.ERROR;
                    }

                    // The kernel is started before the download is queued. Both the success path
                    // and the catch block stop it, so an exception thrown here does not leave it
                    // running.
                    AirExplorer.Core.Kernel.Instance.Start();
                    ConflictOptions options = CommandLineDispatcher.ResolveSpecification(var12);
                    CommandSession.ComputeGetter(new List<CloudClient.Model.ICloudItem>() { item }, util, false, options);

                    CommandLineDispatcher.CollectSpecification();

                    // The result is read from the dispatcher after CollectSpecification and before
                    // the kernel is stopped, so it reflects the queued download.
                    result = CommandLineDispatcher.RemoveSpecification();
                    AirExplorer.Core.Kernel.Instance.Stop(false);
                }
                catch
                {
                    AirExplorer.Core.Kernel.Instance.Stop(false);
                    return CmdError.ERROR;
                }
            }
            else
            {
                // Usage is printed when any required argument is empty, and result stays OK in
                // that case.
                CommandLineDispatcher.PrepareItem(Description, false);
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " download cloud path destinationPath [/O | /R | /S]", false);
                CommandLineDispatcher.PrepareItem("\tcloud\tSource " + CommandLineDispatcher._AuthenticationRequest, false);
                CommandLineDispatcher.PrepareItem("\tpath\tPath to the source folder or file in the cloud", false);
                CommandLineDispatcher.PrepareItem("\tdestinationPath\tPath to a folder where the file(s) will be downloaded, , if the path is not found it will be created", false);
                CommandLineDispatcher.PrepareItem("\t/O\t overwrite if the file exists, default", false);
                CommandLineDispatcher.PrepareItem("\t/R\t rename if the file exists", false);
                CommandLineDispatcher.PrepareItem("\t/S\t skip if the file exists", false);
            }

            return result;
        }
    }
}
