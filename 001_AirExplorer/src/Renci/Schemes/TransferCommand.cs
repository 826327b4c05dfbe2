/*
 * Runs the transfer command, which copies a cloud item from one saved account into a folder of
 * another. It resolves the source item through the source account, finds or creates the
 * destination folder through the destination account, and reads an optional encryption switch. It
 * then queues a single cloud-to-cloud copy on the destination account between starting and
 * stopping the kernel task engine. The exit code comes from
 * CommandLineDispatcher.RemoveSpecification after CollectSpecification runs; if any required
 * argument is empty, it prints usage and returns OK.
 */
using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Resolver;
using Renci.Common;
using Renci.Consumers;
using System;
using System.Collections.Generic;
using System.Linq;
using CloudClient;
using CloudClient.CmdLine;

namespace Renci.Schemes
{
    class TransferCommand
    {
        public static string Description = "Transfers a file from one cloud to another.";
        public static string Name = "transfer";

        /// <summary>
        /// asset and ivk are the source account name and path, and filter and ivk2 are the
        /// destination account and folder path. second3 is the conflict option and, when it starts
        /// with an encrypt switch, also the encryption option; otherwise that option comes from
        /// caller4.
        /// </summary>
        public static CmdError TransferItem(string asset, string ivk, string filter, string ivk2, string second3, string caller4)
        {
            var returnCode = CmdError.OK;
            if (!String.IsNullOrEmpty(ivk) && !String.IsNullOrEmpty(asset) && !String.IsNullOrEmpty(filter) && !String.IsNullOrEmpty(ivk2))
            {
                // An unknown source or destination account returns ERROR without printing anything
                // here, whereas a missing source path or destination folder is reported by name.
                AirExplorer.Core.AccountManager sourceParser = CommandLineDispatcher.CountSpecification(asset);

                if (sourceParser != null)
                {
                    CloudClient.Model.ICloudItem invocationSource = sourceParser.LoginAuthentication(ivk);
                    if (invocationSource == null)
                    {
                        CommandLineDispatcher.PushItem("Source path not found {0}", ivk);
                        return CmdError.ERROR;
                    }

                    var destParser = CommandLineDispatcher.CountSpecification(filter);
                    if (destParser != null)
                    {
                        // PushAuthentication is tried first, and PrintAuthentication only when it
                        // returns null. If both return null, the folder could not be found or
                        // created.
                        var item = destParser.PushAuthentication(ivk2);
                        if (item == null)
                        {
                            item = destParser.PrintAuthentication(ivk2);
                        }

                        if (item != null)
                        {
                            if (second3.StartsWith("/encrypt=") || second3.StartsWith("/encryptName=") || second3.StartsWith("/encryptContent="))
                            {
                                caller4 = second3;
                            }

                            bool encryptContent = false, encryptContentAndName = false, encryptContentAndFileName = false;
                            string encryptionPassword = "";

                            if (!String.IsNullOrEmpty(caller4))
                            {
                                encryptContent = caller4.StartsWith("/encrypt=") || caller4.StartsWith("/encryptName=") || caller4.StartsWith("/encryptContent=");
                                encryptContentAndName = caller4.StartsWith("/encryptName=") || caller4.StartsWith("/encrypt=");
                                // /encrypt= sets all three flags, /encryptName= sets the first two
                                // and /encryptContent= sets only encryptContent. The password is
                                // the text after the first '=', so "/encrypt=" gives a zero-length
                                // one.
                                encryptContentAndFileName = caller4.StartsWith("/encrypt=");
                                if (encryptContent || encryptContentAndName || encryptContentAndFileName)
                                {
                                    if (caller4.Contains("="))
                                    {
                                        encryptionPassword = caller4.Substring(caller4.IndexOf("=") + 1);
                                    }
                                    // With no password in the switch, the destination account must
                                    // have a stored Password. Otherwise the command stops before
                                    // the kernel is started.
                                    if (encryptionPassword.Length == 0 && String.IsNullOrEmpty(destParser.Account.Password))
                                    {
                                        CommandLineDispatcher.PrepareItem("Include an encryption password in the command or configure an encryption password for the account with the user interface first");
                                        return CmdError.ERROR;
                                    }
                                }
                            }

                            AirExplorer.Core.Kernel sessionService = AirExplorer.Core.Kernel.Instance;
                            sessionService.Start();

                            try
                            {
                                ConflictOptions overwrite = CommandLineDispatcher.ResolveSpecification(second3);
                                // The source item is sent as a one-element list, together with the
                                // destination folder, the encryption settings and the conflict
                                // option parsed from second3.
                                destParser.CancelGetter(new List<CloudClient.Model.ICloudItem>() { invocationSource }, item, false, encryptContent, encryptContentAndName, encryptContentAndFileName, encryptionPassword, overwrite);

                                CommandLineDispatcher.CollectSpecification();

                                // returnCode is replaced by RemoveSpecification's result, so the
                                // initial OK survives only on the usage path.
                                returnCode = CommandLineDispatcher.RemoveSpecification();                                

                                sessionService.Stop(false);                                
                            }
                            catch
                            {
                                // Any exception while queueing or collecting stops the kernel and
                                // returns ERROR.
                                sessionService.Stop(false);
                                return CmdError.ERROR;
                            }
                        }
                        else
                        {
                            CommandLineDispatcher.PushItem("Could not find or create the destination folder {0}", ivk2);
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
                    return CmdError.ERROR;
                }
            }
            else
            {
                CommandLineDispatcher.PrepareItem(Description);
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " transfer sourceCloud sourcePath destinationCloud destinationPath [/O | /R | /S] [/encrypt | /encryptName | /encryptContent]");
                CommandLineDispatcher.PrepareItem("\tsourceCloud\tSource " + CommandLineDispatcher._AuthenticationRequest);
                CommandLineDispatcher.PrepareItem("\tsourcePath\tPath to the source folder or file in the cloud");
                CommandLineDispatcher.PrepareItem("\tdestinationCloud\tDestination " + CommandLineDispatcher._AuthenticationRequest);
                CommandLineDispatcher.PrepareItem("\tdestinationPath\tTarget directory in the destination cloud");
                CommandLineDispatcher.PrepareItem("\t/O\t overwrite if the file exists, default");
                CommandLineDispatcher.PrepareItem("\t/R\t rename if the file exists");
                CommandLineDispatcher.PrepareItem("\t/S\t skip if the file exists");
                CommandLineDispatcher.PrepareItem("\t/encrypt=<encryptionPassword>\t encrypt file content, file name and folders names");
                CommandLineDispatcher.PrepareItem("\t/encryptName=<encryptionPassword>\t encrypt file content and name");
                CommandLineDispatcher.PrepareItem("\t/encryptContent=<encryptionPassword>\t encrypt file content");
                CommandLineDispatcher.PrepareItem("\t/Do not include encryptionPassword to use the configured password for encryptions for the target account");
            }            

            return returnCode;
        }
    }
}
