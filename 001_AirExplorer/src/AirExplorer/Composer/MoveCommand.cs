/*
 * Implements the move command. It resolves the cloud account, finds the source item, then finds or
 * creates the destination folder, and runs SortGetter with the kernel started, returning
 * RemoveSpecification's code. Each lookup failure returns ERROR early, before the kernel is
 * started. Missing arguments print usage and return OK.
 */
using AirExplorer.Resolver;
using Renci.Schemes;

namespace AirExplorer.Composer
{
	class MoveCommand
	{

		public static string Description = "Moves a file or a folder to another location in a cloud server.";
		public static string Name = "move";
		public static CloudClient.CmdLine.CmdError CallItem (string arg1, string arg2, string arg3)
		{
			CloudClient.CmdLine.CmdError lError = CloudClient.CmdLine.CmdError.OK;
			
			if (!string.IsNullOrEmpty (arg2) && !string.IsNullOrEmpty (arg1) && !string.IsNullOrEmpty (arg3)) {
				AirExplorer.Core.AccountManager lProvider = CommandLineDispatcher.CountSpecification (arg1);
				if (lProvider == null)
					return CloudClient.CmdLine.CmdError.ERROR;

				CloudClient.Model.ICloudItem lFolder = lProvider.LoginAuthentication (arg2);

				if (lFolder == null) {
					CommandLineDispatcher.PushItem ("Path not found {0}", arg2);
					return CloudClient.CmdLine.CmdError.ERROR;
				}

				// The destination is first looked up as a folder. Only when that gives null is
				// PrintAuthentication tried, the same call whose non-null result the mkdir command
				// reports as "Folder created".
				CloudClient.Model.ICloudFolder lNewParent = lProvider.PushAuthentication (arg3);

				if (lNewParent == null)
					lNewParent = lProvider.PrintAuthentication (arg3);

				if (lNewParent == null) {
					CommandLineDispatcher.PushItem ("Could not find or create the destination folder {0}", arg3);
					return CloudClient.CmdLine.CmdError.ERROR;
				}

				AirExplorer.Core.Kernel.Instance.Start ();

				try {

					lProvider.SortGetter (lFolder, lNewParent);
					CommandLineDispatcher.CollectSpecification ();
					lError = CommandLineDispatcher.RemoveSpecification ();
					AirExplorer.Core.Kernel.Instance.Stop (false);
				} catch {
					AirExplorer.Core.Kernel.Instance.Stop (false);
					return CloudClient.CmdLine.CmdError.ERROR;
				}
				
			} else {
				CommandLineDispatcher.PrepareItem (Description);

				CommandLineDispatcher.PrepareItem (CommandLineDispatcher.m_InvocationRequest + " move cloud path destinationPath");

				CommandLineDispatcher.PrepareItem ("\tcloud\t" + CommandLineDispatcher._AuthenticationRequest);

 
				CommandLineDispatcher.PrepareItem ("\tpath\tPath to the source file or folder to move");
 
				CommandLineDispatcher.PrepareItem ("\tdestinationPath\tFolder where the file or folder will be moved");
			}

			return lError;
		}
	}
}
