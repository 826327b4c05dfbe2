using CloudClient.CmdLine;
using CloudClient.Sync;

// Places of the command-line program whose job belongs to another issue: the dispatcher
// (AirExplorer/Resolver/WorkerListenerResolver) and the help name them, and their files rest on the renamed copy's
// missing hubs (zip library, bandwidth scheduler, mail). Each holds only the
// members its callers use and says that the job is not available; the issue of its job builds the class named there
// and drops the entry here.

namespace AirExplorer.Services
{
    /// <summary>"zipupload" (zip-upload issue; AirExplorer/Services/StatusAttributeService.cs, on the renamed copy's zip classes).</summary>
    internal class StatusAttributeService
    {
        public static string Name = "zipupload";
        public static string Description = "Zip and upload a file or a folder to a cloud server.";

        public static CmdError InsertItem(string info, string pol, string proc, string pred2, string last3)
        {
            AirExplorer.Resolver.WorkerListenerResolver.PrepareItem(Name + " is not available in this build");
            return CmdError.ERROR;
        }
    }
}

namespace Renci.Instances
{
    /// <summary>"/speedlimit=" (bandwidth issue; Renci/Instances/CustomerClient.cs, bandwidth.xml through the renamed copy's scheduler).</summary>
    internal class CustomerClient
    {
        public static CustomerClient CheckBroadcaster()
        {
            return new CustomerClient();
        }

        public void ComputeBroadcaster(string value, bool ispred)
        {
        }
    }
}

namespace AirExplorer.Listeners
{
    /// <summary>"/emailresult" (mail issue; the renamed copy's hub FacadeIdentifier, which no file holds).</summary>
    internal static class FacadeIdentifier
    {
        public static void SendEmail(string subject, string body, bool html, out string error)
        {
            error = "Sending e-mail is not available in this build";
        }
    }
}
