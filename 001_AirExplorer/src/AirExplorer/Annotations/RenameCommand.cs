/*
 * Implements the rename command. It resolves the cloud account, looks up the item at the path, and
 * calls DeleteGetter with the new name. That call runs between kernel Start and Stop(false), and
 * the method returns the code from RemoveSpecification. If any of the three arguments is null or
 * empty, it prints usage instead and returns OK.
 */
namespace AirExplorer.Annotations
{
	class RenameCommand
	{

		public static string Description = "Renames a file or a folder in a cloud server.";
		public static string Name = "rename";
		public static CloudClient.CmdLine.CmdError PrintItem (string arg1, string arg2, string arg3)
		{
			CloudClient.CmdLine.CmdError lError = CloudClient.CmdLine.CmdError.OK;

			if (!string.IsNullOrEmpty (arg2) && !string.IsNullOrEmpty (arg1) && !string.IsNullOrEmpty (arg3)) {
				// A null account returns ERROR without printing a message of its own here.
				AirExplorer.Core.AccountManager lProvider = AirExplorer.Resolver.CommandLineDispatcher.CountSpecification (arg1);

				if (lProvider != null) {
					CloudClient.Model.ICloudItem lFolder = lProvider.LoginAuthentication (arg2);
					if (lFolder != null) {
						// Start comes before DeleteGetter and Stop(false) after
						// RemoveSpecification, so DeleteGetter, CollectSpecification and
						// RemoveSpecification all run while the kernel is started.
						AirExplorer.Core.Kernel.Instance.Start ();
						
						lProvider.DeleteGetter (lFolder, arg3);
						
						AirExplorer.Resolver.CommandLineDispatcher.CollectSpecification ();
						lError = AirExplorer.Resolver.CommandLineDispatcher.RemoveSpecification ();
						AirExplorer.Core.Kernel.Instance.Stop (false);
					} else {
						AirExplorer.Resolver.CommandLineDispatcher.PushItem ("Path not found {0}", arg2);
						
						return CloudClient.CmdLine.CmdError.ERROR;
					}
				} else
					return CloudClient.CmdLine.CmdError.ERROR;
				
			} else {
				// Example: "rename cloud /a.txt" with no new name lands here, and the method still
				// returns OK because lError was never changed.
				AirExplorer.Resolver.CommandLineDispatcher.PrepareItem (Description);

				AirExplorer.Resolver.CommandLineDispatcher.PrepareItem (AirExplorer.Resolver.CommandLineDispatcher.m_InvocationRequest + " rename cloud path newname");

				AirExplorer.Resolver.CommandLineDispatcher.PrepareItem ("\tcloud\t" + AirExplorer.Resolver.CommandLineDispatcher._AuthenticationRequest);

				AirExplorer.Resolver.CommandLineDispatcher.PrepareItem ("\tpath\tPath to the source file or folder to rename");
				AirExplorer.Resolver.CommandLineDispatcher.PrepareItem ("\tnewname\tNew name for the file or folder");
			}

			return lError;
		}
	}
}
