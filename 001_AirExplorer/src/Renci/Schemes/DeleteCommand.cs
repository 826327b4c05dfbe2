/*
 * Implements the delete command. It resolves the cloud account, looks up the file or folder at the
 * path, and calls FillGetter on it between kernel Start and Stop(false). After
 * CollectSpecification it returns the code from RemoveSpecification. An unresolved account or a
 * missing path returns ERROR early, the latter with a "Path not found" message; missing arguments
 * print usage and return OK.
 */
using AirExplorer.Resolver;
using Renci.Schemes;

namespace Renci.Schemes
{
	class DeleteCommand
	{

		public static string Description = "Deletes a file or a folder in a cloud server.";
		public static string Name = "delete";
		public static CloudClient.CmdLine.CmdError DeleteItem (string arg1, string arg2)
		{
			CloudClient.CmdLine.CmdError lError = CloudClient.CmdLine.CmdError.OK;
			
			if (!string.IsNullOrEmpty (arg2) && !string.IsNullOrEmpty (arg1)) {
				AirExplorer.Core.AccountManager lProvider = CommandLineDispatcher.CountSpecification (arg1);
				// Unlike a missing path, a null account returns ERROR with no message printed
				// here.
				if (lProvider != null) {
					CloudClient.Model.ICloudItem lFolder = lProvider.LoginAuthentication (arg2);

					if (lFolder != null) {
						AirExplorer.Core.Kernel.Instance.Start ();
						lProvider.FillGetter (lFolder);
						CommandLineDispatcher.CollectSpecification ();
						lError = CommandLineDispatcher.RemoveSpecification ();
						AirExplorer.Core.Kernel.Instance.Stop (false);
					} else {
						CommandLineDispatcher.PushItem ("Path not found {0}", arg2);
						return CloudClient.CmdLine.CmdError.ERROR;
					}
				} else
					return CloudClient.CmdLine.CmdError.ERROR;
				
			} else {
				CommandLineDispatcher.PrepareItem (Description);
				CommandLineDispatcher.PrepareItem (CommandLineDispatcher.m_InvocationRequest + " delete cloud path");
				CommandLineDispatcher.PrepareItem ("\tcloud\t" + CommandLineDispatcher._AuthenticationRequest);
				CommandLineDispatcher.PrepareItem ("\tpath\tPath to the source file or folder to delete");
			}

			return lError;
		}
	}
}
