/*
 * Runs the command-line zip-and-upload. It checks the local source, which is a plain path or a
 * wildcard pattern, and resolves the cloud account and destination folder, asking the server for
 * it when the lookup finds none. It builds zip options from the password and compression switches.
 * A callback registered on the server records the outcome of each upload in two captured locals,
 * returnValue and atLeastOk. The method then starts the kernel, queues one upload per matched
 * path, and turns mixed success and failure into PARTIALERROR.
 */
using AirExplorer.Annotations;
using AirExplorer.Classes;
using AirExplorer.Expressions;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using CloudClient;
using CloudClient.CmdLine;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace AirExplorer.Services
{
    class ZipUploadCommand
    {
        public static string Name = "zipupload";
        public static string Description = "Zip and upload a file or a folder to a cloud server.";

        /// <summary>
        /// info is the local source, pol the cloud account and proc the destination folder. pred2
        /// and last3 carry the optional /zippassword= and /compressionlevel= switches, in either
        /// order.
        /// </summary>
        public static CmdError InsertItem(string info, string pol, string proc, string pred2, string last3)
        {
            CmdError returnValue = CmdError.OK;

            bool atLeastOk = false;
            if (!string.IsNullOrEmpty(info) && !string.IsNullOrEmpty(pol) && !string.IsNullOrEmpty(proc))
            {
                AirExplorer.Core.AccountManager server = CommandLineDispatcher.CountSpecification(pol);
                if (server != null)
                {
                    // If the compression switch came first, the two values are swapped, so from
                    // here pred2 holds the password and last3 the level.
                    if (pred2.StartsWith("/compressionlevel="))
                    {
                        string temp = last3;
                        last3 = pred2;
                        pred2 = temp;
                    }

                    // Only the prefix is stripped. A value without it is kept unchanged.
                    if (pred2.StartsWith("/zippassword="))
                    {
                        pred2 = pred2.Substring(pred2.IndexOf("=") + 1);
                    }

                    if (last3.StartsWith("/compressionlevel="))
                    {
                        last3 = last3.Substring(last3.IndexOf("=") + 1);
                    }

                    // The level starts as Normal. "1" selects BestSpeed and "3" selects
                    // BestCompression, and any other value, including "2" or an empty one, keeps
                    // Normal.
                    ZipOptions extraData = new ZipOptions() { Password = pred2 };
                    extraData.SetCompressionLevel(ZipOptions.CompressionLevels.Normal);
                    if (last3 == "1")
                    {
                        extraData.SetCompressionLevel(ZipOptions.CompressionLevels.BestSpeed);
                    }
                    else if (last3 == "3")
                    {
                        extraData.SetCompressionLevel(ZipOptions.CompressionLevels.BestCompression);
                    }

                    // A path without '*' or '?' must exist as a file or folder. A wildcard path is
                    // checked only for its parent folder.
                    if (!info.Contains("*") && !info.Contains("?"))
                    {
                        if (!File.Exists(info) && !Directory.Exists(info))
                        {
                            CommandLineDispatcher.PushItem("Source path not found {0}", info);
                            return CmdError.ERROR;
                        }
                    }
                    else
                    {
                        // A wildcard path with no backslash (or "/") is matched in the current folder.
                        if (info.LastIndexOfAny(new[] { '\\', '/' }) < 0)
                            info = "." + Path.DirectorySeparatorChar + info;
                        string folderPath = info.Substring(0, info.LastIndexOfAny(new[] { '\\', '/' }));
                        if (!Directory.Exists(folderPath))
                        {
                            CommandLineDispatcher.PushItem("Source path not found {0}", info);
                            return CmdError.ERROR;
                        }
                    }

                    ManualResetEvent uploadsDone = new ManualResetEvent(false);
                    // If the lookup does not return a folder, PrintAuthentication is tried with
                    // the same path. Only when that also yields null is the destination reported
                    // as missing.
                    CloudClient.Model.ICloudFolder item = server.LoginAuthentication(proc) as CloudClient.Model.ICloudFolder;
                    if (item == null)
                    {
                        item = server.PrintAuthentication(proc);
                    }

                    if (item != null)
                    {
                        // The tag passed to the callback is an object array holding the local path
                        // and the task state. A Cancelled state is reported as an existing file
                        // being skipped and does not set ERROR. Any other failure sets ERROR, and
                        // a success sets atLeastOk.
                        server.DisableAuthentication(new TestsBaseExpression(delegate (CloudClient.Model.ICloudFolder uploaded, bool success, object tag) {
                            object[] args = (object[])tag;
                            string local = args[0] as string;
                            TaskState state = (TaskState)args[1];

                            if (!success)
                            {
                                if (state == TaskState.Cancelled)
                                {
                                    CommandLineDispatcher.PushItem("File already exists, ignoring upload {0} to {1}", local, uploaded.FullPath);
                                }
                                else
                                {
                                    CommandLineDispatcher.PushItem("Error uploading {0}", local);
                                    returnValue = CmdError.ERROR;
                                }
                            }
                            else
                            {
                                atLeastOk = true;
                                CommandLineDispatcher.PushItem("{0} uploaded successfully", local);
                            }

                            // uploadsDone is set once every task in the kernel's list is
                            // Completed, Error or Cancelled.
                            if (AirExplorer.Core.Kernel.Instance.Tasks.CalculateComparator().All(task => task.State == TaskState.Completed || task.State == TaskState.Error || task.State == TaskState.Cancelled))
                            {
                                uploadsDone.Set();
                            }
                        }));

                        // The kernel is started only after the callback is registered, so the
                        // callback is attached before any upload begins.
                        AirExplorer.Core.Kernel.Instance.Start();
                        try
                        {
                            if (!info.Contains("*") && !info.Contains("?"))
                            {
                                // Every upload uses ConflictOptions.Overwrite and the same zip
                                // options.
                                server.InterruptGetter(new string[] { info }, item, false, false, false, false, "", ConflictOptions.Overwrite, extraData);
                            }
                            else
                            {
                                string folderPath = info.Substring(0, info.LastIndexOfAny(new[] { '\\', '/' }));
                                string searchPattern = info.Substring(info.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                                // The pattern is matched only in the top folder, for example
                                // "*.log" in "C:\data". Matching files are queued one by one, then
                                // matching folders.
                                string[] files = Directory.GetFiles(folderPath, searchPattern, SearchOption.TopDirectoryOnly);
                                string[] folders = Directory.GetDirectories(folderPath, searchPattern, SearchOption.TopDirectoryOnly);
                                foreach (string file in files)
                                {
                                    server.InterruptGetter(new string[] { file }, item, false, false, false, false, "", ConflictOptions.Overwrite, extraData);
                                }

                                foreach (string folder in folders)
                                {
                                    server.InterruptGetter(new string[] { folder }, item, false, false, false, false, "", ConflictOptions.Overwrite, extraData);
                                }
                            }

                            CommandLineDispatcher.CollectSpecification();
                            AirExplorer.Core.Kernel.Instance.Stop(false);
                        }
                        catch
                        {
                            // On an exception the kernel is stopped and ERROR is returned at once,
                            // without the PARTIALERROR adjustment below.
                            AirExplorer.Core.Kernel.Instance.Stop(false);
                            return CmdError.ERROR;
                        }
                    }
                    else
                    {
                        CommandLineDispatcher.PushItem("Could not find or create the destination folder {0}", proc);
                        return CmdError.ERROR;
                    }
                }
                else
                {
                    return CmdError.ERROR;
                }
            }
            else
            {
                CommandLineDispatcher.PrepareItem(Description, false);
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " zipupload source cloud destination [/zippassword=<password>] [/compressionlevel=1|2|3]", false);
                CommandLineDispatcher.PrepareItem("\tsource\tPath to a local file or folder", false);
                CommandLineDispatcher.PrepareItem("\tcloud\tTarget " + CommandLineDispatcher._AuthenticationRequest, false);
                CommandLineDispatcher.PrepareItem("\tdestination\tPath to the destination folder in the target cloud, if the path is not found it will be created", false);
                CommandLineDispatcher.PrepareItem("\t/zippassword=<zipPassword>\t encrypt the zip file with a password", false);
                CommandLineDispatcher.PrepareItem("\t/compressionlevel=1|2|3\t compression level, default is 2, best compression is 3, fast compression is 1", false);
            }

            // Take a run of three uploads where two succeed and one fails. The callback sets both
            // atLeastOk and ERROR, so the command returns PARTIALERROR.
            if (atLeastOk && returnValue == CmdError.ERROR)
            {
                returnValue = CmdError.PARTIALERROR;
            }

            return returnValue;
        }
    }
}
