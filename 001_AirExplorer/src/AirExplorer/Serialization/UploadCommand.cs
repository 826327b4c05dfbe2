/*
 * Runs the upload command: it checks the arguments, resolves the cloud account and the destination
 * folder, reads an optional encryption switch, and queues each local source for upload through the
 * account object. A result callback registered on the account logs each finished item. It records
 * success or failure in two locals it shares with the method, which turns them into OK, ERROR or
 * PARTIALERROR at the end. The kernel task engine is started before the uploads are queued and
 * stopped afterwards, on both the normal path and the exception path. If any of the first three
 * arguments is empty, it prints the usage text and returns OK.
 */
using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Resolver;
using AirExplorer.Structs;
using Renci.Common;
using Renci.Consumers;
using Renci.Schemes;
using System;
using System.IO;
using System.Threading;
using CloudClient;
using CloudClient.CmdLine;
using System.Linq;

namespace AirExplorer.Serialization
{
    class UploadCommand
    {
        public static string Description = "Uploads a file or a folder to a cloud server.";
        public static string Name = "upload";

        /// <summary>
        /// reference is the local source path, result the account name and state the destination
        /// folder path. value2 is read as the conflict option and also, when it starts with an
        /// encrypt switch, as the encryption option. So the encryption switch may sit in either of
        /// the last two positions.
        /// </summary>
        public static CmdError DefineItem(string reference, string result, string state, string value2, string x3)
        {            
            // Both locals are captured by the result callback below: a finished item sets
            // at_least_one_success, and a failed item that was not a skip sets returnCode to
            // ERROR.
            CmdError returnCode = CmdError.OK;
            bool at_least_one_success = false;
            if (!String.IsNullOrEmpty(reference) && !String.IsNullOrEmpty(result) && !String.IsNullOrEmpty(state))
            {
                // An unknown account makes the lookup return null, and the method then returns
                // ERROR without printing a message here.
                AirExplorer.Core.AccountManager destinationParser = CommandLineDispatcher.CountSpecification(result);
                if (destinationParser != null)
                {
                    if (value2.StartsWith("/encrypt=") || value2.StartsWith("/encryptName=") || value2.StartsWith("/encryptContent="))
                    {
                        x3 = value2;
                    }

                    // Flag mapping: /encrypt= sets all three flags, /encryptName= sets the first
                    // two, and /encryptContent= sets only encryptContent.
                    bool encryptContent = false, encryptContentAndName = false, encryptContentAndFileName = false;
                    string encryptionPassword = "";

                    if (!String.IsNullOrEmpty(x3))
                    {
                        encryptContent = x3.StartsWith("/encrypt=") || x3.StartsWith("/encryptName=") || x3.StartsWith("/encryptContent=");
                        encryptContentAndName = x3.StartsWith("/encryptName=") || x3.StartsWith("/encrypt=");                        
                        encryptContentAndFileName = x3.StartsWith("/encrypt=");
                        if (encryptContent || encryptContentAndName || encryptContentAndFileName)
                        {
                            if (x3.Contains("="))
                            {
                                // The password is everything after the first '=', so
                                // "/encryptName=ab=c" gives "ab=c" and "/encrypt=" gives a
                                // zero-length password.
                                encryptionPassword = x3.Substring(x3.IndexOf("=") + 1);
                            }
                            // A zero-length password is accepted only when the destination account
                            // has a non-empty Password. Otherwise the command stops before the
                            // kernel is started or anything is queued.
                            if (encryptionPassword.Length == 0 && String.IsNullOrEmpty(destinationParser.Account.Password))
                            {
                                CommandLineDispatcher.PrepareItem("Include an encryption password in the command or configure an encryption password for the account with the user interface first");
                                return CmdError.ERROR;
                            }
                        }
                    }

                    // A wildcard is allowed only in the last path segment. The folder before the
                    // last backslash (or "/") must exist. A pattern with neither is matched in the
                    // current folder.
                    if (reference.Contains("*") || reference.Contains("?"))
                    {
                        // A bare pattern such as "*.txt" becomes "." plus the platform separator
                        // plus "*.txt". The split below then yields the folder "." and the pattern
                        // "*.txt".
                        if (reference.LastIndexOfAny(new[] { '\\', '/' }) < 0)
                            reference = "." + Path.DirectorySeparatorChar + reference;
                        string sPath = reference.Substring(0, reference.LastIndexOfAny(new[] { '\\', '/' }));
                        string searchPattern = reference.Substring(reference.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                        if (!Directory.Exists(sPath))
                        {
                            CommandLineDispatcher.PushItem("Source path not found {0}", reference);
                            return CmdError.ERROR;
                        }
                    }
                    else if (!File.Exists(reference) && !Directory.Exists(reference))
                    {
                        CommandLineDispatcher.PushItem("Source path not found {0}", reference);
                        return CmdError.ERROR;
                    }

                    // The result callback sets this event once every task in the kernel's task
                    // list is Completed, Error or Cancelled.
                    ManualResetEvent event_ = new ManualResetEvent(false);
                    CloudClient.Model.ICloudFolder item = null;
                    try
                    {
                        // The cast assumes the looked-up folder is an CloudClient.Model.ICloudFolder. Any
                        // exception while resolving or creating it returns ERROR.
                        item = (CloudClient.Model.ICloudFolder)destinationParser.LoginAuthentication(state);
                        // If the lookup returns null, PrintAuthentication is tried as a second
                        // step. The usage text describes a missing destination as one that will be
                        // created.
                        if (item == null)
                            item = destinationParser.PrintAuthentication(state);
                        if (item == null)
                        {
                            CommandLineDispatcher.PushItem("Could not find or create the destination folder {0}", state);
                            return CmdError.ERROR;
                        }
                    }
                    catch
                    {
                        return CmdError.ERROR;
                    }

                    // The callback's tag is an object array holding the source path at index 0 and
                    // the task's TaskState at index 1. A failure whose state is Cancelled is
                    // logged as a skip because the file already exists, and it leaves returnCode
                    // unchanged. Any other failure sets returnCode to ERROR.
                    destinationParser.DisableAuthentication(new TestsBaseExpression( (item_, success, tag) =>
                   {

                       object[] array = (object[])tag;
                       string sPath = array[0] as string;

                       if (success)
                       {
                           at_least_one_success = true;
                           CommandLineDispatcher.PushItem("{0} uploaded successfully", sPath);
                       }
                       else
                       {
                           if ((TaskState)array[1] == TaskState.Cancelled)
                           {
                               CommandLineDispatcher.PushItem("File already exists, ignoring upload {0} to {1}", new object[] { sPath, item_.FullPath });
                           }
                           else
                           {
                               CommandLineDispatcher.PushItem("Error uploading {0}", new object[] { sPath });                               
                               returnCode = CmdError.ERROR;
                           }
                       }

                       // The check covers all tasks the kernel holds, not only those queued by
                       // this command, before it signals the event.
                       if (AirExplorer.Core.Kernel.Instance.Tasks.CalculateComparator().All(t => t.State == TaskState.Completed || t.State == TaskState.Error || t.State == TaskState.Cancelled))
                       {
                           event_.Set();
                       }
                   }));

                    AirExplorer.Core.Kernel sessionService = AirExplorer.Core.Kernel.Instance;
                    sessionService.Start();

                    try
                    {                        
                        if (!reference.Contains("*") && !reference.Contains("?"))
                        {
                            // The conflict option (/O, /R or /S in the usage text) is resolved
                            // from value2. The source is queued as a one-element array with the
                            // destination folder and the encryption settings.
                            ConflictOptions overwrite = CommandLineDispatcher.ResolveSpecification(value2);
                            destinationParser.InterruptGetter(new string[] { reference }, item, false, encryptContent, encryptContentAndName, encryptContentAndFileName, encryptionPassword, overwrite);
                        }
                        else
                        {
                            // The folder and the pattern are split again at the last separator, as
                            // in the validation step. Matching is top-level only, so "docs\*.pdf"
                            // takes the PDFs directly in docs and none from its subfolders.
                            string sPath = reference.Substring(0, reference.LastIndexOfAny(new[] { '\\', '/' }));
                            string searchPattern = reference.Substring(reference.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                            // Matching files are queued first, then matching folders, each as a
                            // separate upload with the same destination, encryption and conflict
                            // settings.
                            string[] files = Directory.GetFiles(sPath, searchPattern, SearchOption.TopDirectoryOnly);
                            string[] dirs = Directory.GetDirectories(sPath, searchPattern, SearchOption.TopDirectoryOnly);

                            foreach (string f in files)
                            {
                                ConflictOptions overwrite = CommandLineDispatcher.ResolveSpecification(value2);
                                destinationParser.InterruptGetter(new string[] { f }, item, false, encryptContent, encryptContentAndName, encryptContentAndFileName, encryptionPassword, overwrite);
                            }

                            foreach (string d in dirs)
                            {
                                ConflictOptions overwrite = CommandLineDispatcher.ResolveSpecification(value2);
                                destinationParser.InterruptGetter(new string[] { d }, item, false, encryptContent, encryptContentAndName, encryptContentAndFileName, encryptionPassword, overwrite);
                            }

                        }
                        // CollectSpecification runs after every item is queued and before the
                        // kernel is stopped.
                        CommandLineDispatcher.CollectSpecification();
                        sessionService.Stop(false);                       
                    }
                    catch
                    {
                        // If any exception occurs while queueing, the kernel is stopped and ERROR
                        // is returned, whatever the callback has recorded so far.
                        sessionService.Stop(false);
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
                CommandLineDispatcher.PrepareItem(Description);
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " upload source cloud destination [/O | /R | /S] [/encrypt | /encryptName | /encryptContent]");
                CommandLineDispatcher.PrepareItem("\tsource\tPath to a local file or folder");
                CommandLineDispatcher.PrepareItem("\tcloud\tTarget " + CommandLineDispatcher._AuthenticationRequest);
                CommandLineDispatcher.PrepareItem("\tdestination\tPath to the destination folder in the target cloud, if the path is not found it will be created");
                CommandLineDispatcher.PrepareItem("\t/O\t overwrite if the file exists, default");
                CommandLineDispatcher.PrepareItem("\t/R\t rename if the file exists");
                CommandLineDispatcher.PrepareItem("\t/S\t skip if the file exists");
                CommandLineDispatcher.PrepareItem("\t/encrypt=<encryptionPassword>\t encrypt file content, file name and folders names");
                CommandLineDispatcher.PrepareItem("\t/encryptName=<encryptionPassword>\t encrypt file content and name");
                CommandLineDispatcher.PrepareItem("\t/encryptContent=<encryptionPassword>\t encrypt file content");
                CommandLineDispatcher.PrepareItem("\t/Do not include encryptionPassword to use the configured password for encryptions for the target account");
            }
            // If the callback has recorded at least one success and one failure by this point, the
            // result becomes PARTIALERROR. For example, three files with one failure give
            // PARTIALERROR, while three failures stay ERROR.
            if (at_least_one_success && returnCode == CmdError.ERROR)
            {
                returnCode = CmdError.PARTIALERROR;
            }
            return returnCode;
        }
    }
}
