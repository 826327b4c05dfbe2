/*
 * Runs the upload console command. It checks the three arguments, the cloud account and the local
 * source, then resolves the destination folder and calls z9WhHG54ek once per source path; a
 * wildcard pattern is first expanded into the matching top-level files and folders. A handler
 * attached to account.EuWFt26CEO records each reported outcome in captured locals. If an argument
 * is missing, it prints usage text and returns Success. If some items succeeded and others failed,
 * the result becomes Updated instead of CloudNotFound.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace UploadCommands
{
	internal class UploadCommand
	{
		public static string Description = "Uploads a file or a folder to a cloud server.";

		public static string Name = "upload";

		public static ExitCodes.CommandResult Upload(string source, string cloudName, string destination, string switchArgs)
		{
			bool anysuccess = false;
			ExitCodes.CommandResult result = ExitCodes.CommandResult.Success;
			// All three arguments must be non-empty; otherwise only the usage text is printed.
			if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(cloudName) && !string.IsNullOrEmpty(destination))
			{
				CloudApi.AccountInfo account = Shell.ConsoleOutput.D9NwAZFfIQb(cloudName);
				if (account == null)
				{
					return ExitCodes.CommandResult.CloudNotFound;
				}
				// A source without * or ? must exist as a file or a directory.
				if (!source.Contains("*") && !source.Contains("?"))
				{
					if (!File.Exists(source) && !Directory.Exists(source))
					{
						Shell.ConsoleOutput.SoawAaajpdh("Source path not found {0}", new object[]
						{
							source
						});
						return ExitCodes.CommandResult.CloudNotFound;
					}
				}
				else
				{
					// A wildcard source must contain a backslash before the pattern. Without one,
					// the source is reported as not found.
					string folderPath = source.LastIndexOf("\\") < 0 ? null : source.Substring(0, source.LastIndexOf("\\"));
					if (!Directory.Exists(folderPath))
					{
						Shell.ConsoleOutput.SoawAaajpdh("Source path not found {0}", new object[]
						{
							source
						});
						return ExitCodes.CommandResult.CloudNotFound;
					}
				}
				ManualResetEvent oSignalEvent = new ManualResetEvent(false);
				// If the first lookup returns null, viehGW0c8I is tried. If both return null, the
				// command stops with CloudNotFound.
				CloudClient.Model.ICloudFolder cloudFolder = (CloudClient.Model.ICloudFolder)account.qOphI57DZP(destination);
				if (cloudFolder == null)
				{
					cloudFolder = account.viehGW0c8I(destination);
				}
				if (cloudFolder == null)
				{
					Shell.ConsoleOutput.SoawAaajpdh("Could not find or create the destination folder {0}", new object[]
					{
						destination
					});
					return ExitCodes.CommandResult.CloudNotFound;
				}
				// The tag is an object array: element 0 is the source text shown in messages and
				// element 1 is its OperationState. A failure whose state is FileFound is only
				// reported, while any other failure sets result to CloudNotFound. The event is set
				// once every task is Failed, Success or FileFound.
				account.EuWFt26CEO += delegate(CloudClient.Model.ICloudItem item, bool success, object tag)
				{
					object[] array = (object[])tag;
					string text = array[0] as string;
					if (success)
					{
						anysuccess = true;
						Shell.ConsoleOutput.SoawAaajpdh("{0} uploaded successfully", new object[]
						{
							text
						});
					}
					else if ((y8496pv9QpmYrLfwuTo.OperationState)array[1] == y8496pv9QpmYrLfwuTo.OperationState.FileFound)
					{
						Shell.ConsoleOutput.SoawAaajpdh("File already exists, ignoring upload {0} to {1}", new object[]
						{
							text,
							item.FullPath
						});
					}
					else
					{
						Shell.ConsoleOutput.SoawAaajpdh("Error uploading {0}", new object[]
						{
							text
						});
						result = ExitCodes.CommandResult.CloudNotFound;
					}
					if (iQdwE8vqJYZJxfWbUdJ.AccountResolver.Y43HzqkYGB().Tasks.OaAUN1XLr6().All((arCeUXvLeBSh5FfZtWq.CloudOperation task) => task.State == y8496pv9QpmYrLfwuTo.OperationState.Failed || task.State == y8496pv9QpmYrLfwuTo.OperationState.Success || task.State == y8496pv9QpmYrLfwuTo.OperationState.FileFound))
					{
						oSignalEvent.Set();
					}
				};
				iQdwE8vqJYZJxfWbUdJ.AccountResolver.Y43HzqkYGB().DWuHc903I0();
				try
				{
					if (!source.Contains("*") && !source.Contains("?"))
					{
						CHgkh5pFRmwRTfki2KB.QT64bWpYJ1DUwgKNgaQ switches = Shell.ConsoleOutput.vq3wAJPLy7E(switchArgs);
						account.z9WhHG54ek(new string[]
						{
							source
						}, cloudFolder, false, false, false, switches);
					}
					else
					{
						// The split point is the last backslash, which was checked above. For
						// C:\data\*.txt the folder is C:\data and the pattern is *.txt. Matching
						// files are passed first, then matching folders, and each gets its own
						// switches parsed from switchArgs.
						string folderPath2 = source.Substring(0, source.LastIndexOf("\\"));
						string searchPattern = source.Substring(source.LastIndexOf("\\") + 1);
						string[] files = Directory.GetFiles(folderPath2, searchPattern, SearchOption.TopDirectoryOnly);
						string[] directories = Directory.GetDirectories(folderPath2, searchPattern, SearchOption.TopDirectoryOnly);
						foreach (string text in files)
						{
							CHgkh5pFRmwRTfki2KB.QT64bWpYJ1DUwgKNgaQ switches2 = Shell.ConsoleOutput.vq3wAJPLy7E(switchArgs);
							account.z9WhHG54ek(new string[]
							{
								text
							}, cloudFolder, false, false, false, switches2);
						}
						foreach (string text2 in directories)
						{
							CHgkh5pFRmwRTfki2KB.QT64bWpYJ1DUwgKNgaQ switches3 = Shell.ConsoleOutput.vq3wAJPLy7E(switchArgs);
							account.z9WhHG54ek(new string[]
							{
								text2
							}, cloudFolder, false, false, false, switches3);
						}
					}
					Shell.ConsoleOutput.h79wAwwK6dt();
					iQdwE8vqJYZJxfWbUdJ.AccountResolver.Y43HzqkYGB().zAUHGKFoke(false);
				}
				catch
				{
					// Any exception from the calls above ends the command with CloudNotFound after
					// zAUHGKFoke(false) runs, so the Updated adjustment below is never reached.
					iQdwE8vqJYZJxfWbUdJ.AccountResolver.Y43HzqkYGB().zAUHGKFoke(false);
					return ExitCodes.CommandResult.CloudNotFound;
				}
			}
			else
			{
				Shell.ConsoleOutput.XbSwAt2AuLY(UploadCommand.Description, false);
				Shell.ConsoleOutput.XbSwAt2AuLY(Shell.ConsoleOutput.kulwAfpeV5E + " upload source cloud destination [/O | /R | /S]", false);
				Shell.ConsoleOutput.XbSwAt2AuLY("\tsource\tPath to a local file or folder", false);
				Shell.ConsoleOutput.XbSwAt2AuLY("\tcloud\tTarget " + Shell.ConsoleOutput.KvQwAEjiXnn, false);
				Shell.ConsoleOutput.XbSwAt2AuLY("\tdestination\tPath to the destination folder in the target cloud, if the path is not found it will be created", false);
				Shell.ConsoleOutput.XbSwAt2AuLY("\t/O\t overwrite if the file exists, default", false);
				Shell.ConsoleOutput.XbSwAt2AuLY("\t/R\t rename if the file exists", false);
				Shell.ConsoleOutput.XbSwAt2AuLY("\t/S\t skip if the file exists", false);
			}
			// A mixed outcome, where at least one item succeeded and another failed, returns
			// Updated. The early returns above skip this step.
			if (anysuccess && result == ExitCodes.CommandResult.CloudNotFound)
			{
				result = ExitCodes.CommandResult.Updated;
			}
			return result;
		}
	}
}
