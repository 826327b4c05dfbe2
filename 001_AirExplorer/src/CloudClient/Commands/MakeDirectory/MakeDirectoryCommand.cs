/*
 * Runs the mkdir console command: it resolves the named cloud account, refuses when anything
 * already exists at the path, and otherwise creates the folder and prints the outcome. Missing
 * arguments print usage and return AceptOp; every failure returns NoOp.
 */
using axG2RA2RgOE7l5EIA1k;
using SwNMQyhC107hQ86LnwJ;
using xi0ENc2Np25HHFm6Uym;
using CloudClient.Model;

namespace CloudClient.Commands.MakeDirectory
{
    internal class MakeDirectoryCommand
    {
        public static string Description;

        public static string CommandName;

        public static ExitCode Execute(string cloud, string path)
        {
            ExitCode result = ExitCode.AceptOp;
            if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(cloud))
            {
                CloudAccount cloudService = ApplicationContext.GetCloudAccount(cloud);
                if (cloudService == null)
                {
                    return ExitCode.NoOp;
                }
                // Any existing item at the path, file or folder, counts as already existing.
                if (cloudService.GetItem(path) != null)
                {
                    ApplicationContext.WriteLine("Folder already exists", false);
                    return ExitCode.NoOp;
                }
                // A null result from CreateFolder counts as failure; the returned folder is
                // otherwise not used.
                if (cloudService.CreateFolder(path) != null)
                {
                    ApplicationContext.WriteLine("Folder created", false);
                }
                else
                {
                    ApplicationContext.WriteLine("Folder could not be created", false);
                    result = ExitCode.NoOp;
                }
            }
            else
            {
                ApplicationContext.WriteLine(Description, false);
                ApplicationContext.WriteLine(ApplicationContext.UsagePrefix + " mkdir cloud path", false);
                ApplicationContext.WriteLine("\tcloud\t" + ApplicationContext.CloudNames, false);
                ApplicationContext.WriteLine("\tpath\tFull path that will be created", false);
            }
            return result;
        }

        public MakeDirectoryCommand()
        {
        }

        static MakeDirectoryCommand()
        {
            Description = "Creates a new folder in a cloud server.";
            CommandName = "mkdir";
        }
    }
}
