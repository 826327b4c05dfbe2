/*
 * Runs the copy command, either on the local file system or inside one configured cloud account.
 * QueryItem takes the account alias (or Local/0), a source path, a destination folder and an
 * optional conflict switch. Local copies use System.IO and go through RestartItem for folders.
 * Cloud copies resolve the account, start the kernel, queue the copy, wait for every task and take
 * the result from the task counts.
 */
namespace AirExplorer.Listeners {
	using System;
	using System.IO;
	using AirExplorer.Annotations;
	using AirExplorer.Resolver;
	using CloudClient.CmdLine;
	using Renci.Common;

	class CopyCommand {
		public static string Description = "Copies a file or a folder to another location in a cloud server.";

		public static string Name = "copy";

		/// <summary>
		/// Prints usage and returns OK when any of the first three arguments is empty; any fourth
		/// argument other than "/S" means overwrite on the local path.
		/// </summary>
		public static CmdError QueryItem(string value, string counter, string temp, string connection2) {
			CmdError res = CmdError.OK;
			if (!string.IsNullOrEmpty(counter) && !string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(temp)) {
				if (value == "Local" || value == "0") {
					try {
						if (System.IO.Directory.Exists(counter)) {
							// A source folder becomes a folder of the same name inside the
							// destination: C:\a\docs copied to D:\bak gives D:\bak\docs.
							string subFolder2 = System.IO.Path.Combine(temp, new DirectoryInfo(counter).Name);
							System.IO.Directory.CreateDirectory(subFolder2);
							RestartItem(new DirectoryInfo(counter), new DirectoryInfo(subFolder2), connection2 != "/S");
						} else if (System.IO.File.Exists(counter)) {
							string targetFilePath = System.IO.Path.Combine(temp, System.IO.Path.GetFileName(counter));
							// With /S the overwrite flag is false, so an existing target makes
							// File.Copy throw and the catch below returns ERROR.
							System.IO.File.Copy(counter, targetFilePath, connection2 != "/S");
						} else {
							CommandLineDispatcher.PrepareItem(counter + " not found.", false);

							return CmdError.ERROR;
						}
					} catch (Exception e) {
						CommandLineDispatcher.PrepareItem(counter + "could not be copied to " + temp + " : " + e.Message, false);

						return CmdError.ERROR;
					}

					CommandLineDispatcher.PrepareItem(counter + " copied to " + temp, false);
					return CmdError.OK;
				} else {
					AirExplorer.Core.AccountManager ti = CommandLineDispatcher.CountSpecification(value);
					if (ti == null) {
						return CmdError.ERROR;
					}

					CloudClient.Model.ICloudItem pi = ti.LoginAuthentication(counter);
					if (pi == null) {
						CommandLineDispatcher.PushItem("Path not found {0}", counter);
						return CmdError.ERROR;
					}

					CloudClient.Model.ICloudFolder li = ti.PushAuthentication(temp);
					if (li == null) {
						// Tried only when the first lookup returns no destination folder.
						li = ti.PrintAuthentication(temp);
					}

					if (li != null) {
						// The kernel runs only for this copy: CollectSpecification blocks until
						// every task ends, and RemoveSpecification turns the task counts into the
						// result before Stop.
						AirExplorer.Core.Kernel.Instance.Start();

						ti.MoveGetter(pi, li, CommandLineDispatcher.ResolveSpecification(connection2));
						CommandLineDispatcher.CollectSpecification();
						res = CommandLineDispatcher.RemoveSpecification();
						AirExplorer.Core.Kernel.Instance.Stop(false);
					} else {
						CommandLineDispatcher.PushItem("Could not find or create the destination folder {0}", temp);
						return CmdError.ERROR;
					}
				}
			} else {
				CommandLineDispatcher.PrepareItem(Description);
				CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " copy cloud path destinationPath [/O | /S]");
				CommandLineDispatcher.PrepareItem("\tcloud\t" + CommandLineDispatcher._AuthenticationRequest);
				CommandLineDispatcher.PrepareItem("\tpath\tPath to the source file or folder to copy");
				CommandLineDispatcher.PrepareItem("\tdestinationPath\tFolder where the file or folder will be copied");
			}

			return res;
		}

		public static void RestartItem(DirectoryInfo info, DirectoryInfo visitor, bool ishelper) {
			foreach (DirectoryInfo subInfo in info.GetDirectories()) {
				RestartItem(subInfo, visitor.CreateSubdirectory(subInfo.Name), ishelper);
			}

			foreach (FileInfo file in info.GetFiles()) {
				string filename = System.IO.Path.Combine(visitor.FullName, file.Name);
				// A file is copied when its target is missing or overwrite is on; under /S
				// existing files are only reported and the rest of the tree still copies.
				if (!System.IO.File.Exists(filename) | ishelper) {
					file.CopyTo(filename, ishelper);
					CommandLineDispatcher.PrepareItem(file.FullName + " copied to " + filename, false);
				} else {
					CommandLineDispatcher.PrepareItem(file.FullName + " not copied to " + filename + ". File already exists", false);
				}
			}
		}
	}
}
