/*
 * Implements the mkdir command: the path is created only when LoginAuthentication finds no item
 * there, and the outcome is printed as a single line. It returns OK on creation and ERROR when
 * PrintAuthentication gives null or the account is not resolved. It returns NOCOPYDONE when
 * something already exists at the path, and missing arguments print usage and return OK.
 */
using AirExplorer.Resolver;
using Renci.Schemes;

namespace AirExplorer.Licensing
{
	class InterceptorTokenLicense
	{

		public static string Description = "Creates a new folder in a cloud server.";
		public static string Name = "mkdir";
		public static CloudClient.CmdLine.CmdError CompareItem (string arg1, string arg2)
		{
			CloudClient.CmdLine.CmdError lError = CloudClient.CmdLine.CmdError.OK;
			if (!string.IsNullOrEmpty (arg2) && !string.IsNullOrEmpty (arg1)) {
				AirExplorer.Core.AccountManager lProvider = CommandLineDispatcher.CountSpecification (arg1);
				if (lProvider != null) {
					CloudClient.Model.ICloudItem lFolder = lProvider.LoginAuthentication (arg2);
					// Only a null lookup permits creation; any item found at the path, file or
					// folder, counts as already existing.
					if (lFolder == null) {
						if (lProvider.PrintAuthentication (arg2) != null)
							CommandLineDispatcher.PrepareItem ("Folder created");
						else {
							CommandLineDispatcher.PrepareItem ("Folder could not be created");
							lError = CloudClient.CmdLine.CmdError.ERROR;
						}

					} else {
						CommandLineDispatcher.PrepareItem ("Folder already exists");
						return CloudClient.CmdLine.CmdError.NOCOPYDONE;
					}

				} else
					return CloudClient.CmdLine.CmdError.ERROR;
				
			} else {
				CommandLineDispatcher.PrepareItem (Description);

				CommandLineDispatcher.PrepareItem (CommandLineDispatcher.m_InvocationRequest + " mkdir cloud path");

				CommandLineDispatcher.PrepareItem ("\tcloud\t" + CommandLineDispatcher._AuthenticationRequest);

				CommandLineDispatcher.PrepareItem ("\tpath\tFull path that will be created");
			}

			return lError;
		}
	}
}
