/*
 * Implements the quota command. After resolving the cloud account, it calls Connect and stops with
 * ERROR if that returns false, so Provider.Quota and Provider.Available are read only after a
 * successful connection. Unlike the other commands, it does not start the kernel. With no cloud
 * argument it prints usage and returns OK.
 */
using AirExplorer.Resolver;
using AirExplorer.Listeners;
using Renci.Schemes;

namespace AirExplorer.Structs
{
	class QuotaCommand
	{

		public static string Description = "Shows the used and free space in a cloud server.";
		public static string Name = "quota";
		public static CloudClient.CmdLine.CmdError IncludeItem (string arg1)
		{
			CloudClient.CmdLine.CmdError lError = CloudClient.CmdLine.CmdError.OK;

			if (!string.IsNullOrEmpty (arg1)) {
				AirExplorer.Core.AccountManager lProvider = CommandLineDispatcher.CountSpecification (arg1);
				if (lProvider == null)
					return CloudClient.CmdLine.CmdError.ERROR;
				
				if (!lProvider.Connect ()) {
					CommandLineDispatcher.PushItem ("Error connecting to {0}", arg1);
					return CloudClient.CmdLine.CmdError.ERROR;
				}

				// Each value is printed twice: {0} gets the raw number and {1} its
				// AppInfo.FormatSize text.
				CommandLineDispatcher.PushItem ("Quota: \t{0} - {1}", lProvider.Provider.Quota, AppInfo.FormatSize (lProvider.Provider.Quota));

				CommandLineDispatcher.PushItem ("Free space: \t{0} - {1}", lProvider.Provider.Available, AppInfo.FormatSize (lProvider.Provider.Available));
				
			} else {
				CommandLineDispatcher.PrepareItem (Description);

				CommandLineDispatcher.PrepareItem (CommandLineDispatcher.m_InvocationRequest + " quota cloud");

				CommandLineDispatcher.PrepareItem ("\tcloud\t" + CommandLineDispatcher._AuthenticationRequest);
			}

			return lError;
		}
	}
}
