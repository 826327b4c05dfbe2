/*
 * Implements the dir command. It resolves the account, finds the folder at the path, and prints
 * its subfolders and files as a table, optionally walking every subfolder breadth-first with a
 * queue. The optional flags /s and /id may appear in either of the last two argument slots. Each
 * folder is refreshed right before it is listed. Any exception during the walk ends it with ERROR,
 * after whatever was already printed.
 */
using System;
using System.Collections.Generic;

using AirExplorer.Structs;
using AirExplorer.Resolver;

namespace Renci.Common
{
	class DirectoryCommand
	{

		public static string Description = "Lists all the files and folders in a cloud server folder.";
		public static string Name = "dir";
		public static CloudClient.CmdLine.CmdError ListItems (string arg1, string arg2, string arg3, string arg4)
		{
			CloudClient.CmdLine.CmdError lError = CloudClient.CmdLine.CmdError.OK;

			// Only the cloud and path are required; missing either prints usage and returns OK.
			if (string.IsNullOrEmpty (arg2) || string.IsNullOrEmpty (arg1)) {
				CommandLineDispatcher.PrepareItem (Description);
				CommandLineDispatcher.PrepareItem (CommandLineDispatcher.m_InvocationRequest + " dir cloud path [/s] [/id]");
				CommandLineDispatcher.PrepareItem ("\tcloud\t" + CommandLineDispatcher._AuthenticationRequest);
				CommandLineDispatcher.PrepareItem ("\tpath\tFull path of the folder that will be listed");
				CommandLineDispatcher.PrepareItem ("\t/s\tShow subdirectories");
				CommandLineDispatcher.PrepareItem ("\t/id\tShow files and folders Id");
				return lError;
			}

			// Flags are matched case-insensitively in either slot, so "dir cloud /Docs /ID /s"
			// sets both lSubFolders and lShowIds.
			bool lSubFolders = (arg3.ToLower () == "/s" || arg4.ToLower () == "/s");
			bool lShowIds = (arg3.ToLower () == "/id" || arg4.ToLower () == "/id");

			AirExplorer.Core.AccountManager lProvider = CommandLineDispatcher.CountSpecification (arg1);
			if (lProvider != null) {
				CloudClient.Model.ICloudFolder lCurrentFolder = lProvider.PushAuthentication (arg2);

				if (lCurrentFolder != null) {
					try {	

						// read the folders recursively with a queue
						Queue<CloudClient.Model.ICloudFolder> lFolderQueue =
		                    new Queue<CloudClient.Model.ICloudFolder> ();

						lFolderQueue.Enqueue (lCurrentFolder);

						// Folders come out in the order queued, so with /s the start folder is
						// listed first, then its children, then their children, level by level.
						while (lFolderQueue.Count > 0) {
							CloudClient.Model.ICloudFolder lFolderLoop = lFolderQueue.Dequeue ();
							lFolderLoop.Refresh ();

							if (lSubFolders) {
								// With /s, each block is headed by the folder's full path so the
								// listings can be told apart, and ends with a blank line.
								CommandLineDispatcher.PrepareItem (lFolderLoop.FullPath);
							}

							List<string[]> lRows = new List<string[]> ();

							foreach (CloudClient.Model.ICloudFolder lOneFolder in
			                         lFolderLoop.SubDirectories) {

								string[] zz;
								// Folder rows hold "<DIR>" where file rows hold the size, so both
								// share the columns time, size-or-DIR, name and, with /id, Id.
								if (!lShowIds)
									zz = new string[] { lOneFolder.UpdatedTime.ToLocalTime ().ToString (), "<DIR>", lOneFolder.Name };
								else {
									string[] zzz = { lOneFolder.UpdatedTime.ToLocalTime ().ToString (), "<DIR>", lOneFolder.Name, lOneFolder.Id };
									zz = zzz;
								}

								// Subfolders are queued only with /s; without it, just the one
								// folder is listed.
								if (lSubFolders)
									lFolderQueue.Enqueue (lOneFolder);

								lRows.Add (zz);
							}

							foreach (CloudClient.Model.ICloudFile lOneFile in lFolderLoop.Files) {
								string[] zz;
								if (lShowIds)
									zz = new string[] { lOneFile.UpdatedTime.ToLocalTime ().ToString (), lOneFile.Size.ToString (), lOneFile.Name, lOneFile.Id };
								else
									zz = new string[] { lOneFile.UpdatedTime.ToLocalTime ().ToString (), lOneFile.Size.ToString (), lOneFile.Name };
								lRows.Add (zz);
							}

							// RevertSpecification formats all rows of one folder together, with
							// folders before files; a folder with neither prints "Folder is
							// empty".
							if (lRows.Count > 0) {
								CommandLineDispatcher.PrepareItem (CommandLineDispatcher.RevertSpecification (lRows, 1));
							} else
								CommandLineDispatcher.PrepareItem ("Folder is empty");

							if (lSubFolders)
								CommandLineDispatcher.PrepareItem ("");
						}

					} catch (Exception lDirException) {
						// Only the exception's message is printed, and the loop is not resumed, so
						// folders still in the queue after a failing Refresh are not listed.
						lError = CloudClient.CmdLine.CmdError.ERROR;
						CommandLineDispatcher.PushItem ("Folder could not be refreshed, error: {0}", lDirException.Message);

					}

				} else {
					CommandLineDispatcher.PushItem ("Path {0} not found", arg2);
					return CloudClient.CmdLine.CmdError.ERROR;
				}

			} else
				return CloudClient.CmdLine.CmdError.ERROR;
			
			return lError;
		}
	}
}
