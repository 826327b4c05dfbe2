/*
 * Runs the delete console command. Given a cloud name and a path, it looks up the account and the
 * item and asks the account to delete that single item. It then waits through ApplicationContext
 * and returns the exit code recorded there. When either argument is missing it prints usage text
 * and returns AceptOp.
 */
using axG2RA2RgOE7l5EIA1k;
using MfuZtpXHUIWiphiSkgx;
using SwNMQyhC107hQ86LnwJ;
using xi0ENc2Np25HHFm6Uym;
using CloudClient.Model;

namespace CloudClient.Commands.Delete
{
    internal class DeleteCommand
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
                    // An unknown cloud name returns NoOp without printing anything here.
                    return ExitCode.NoOp;
                }
                ICloudItem cloudItem = cloudService.GetItem(path);
                if (cloudItem == null)
                {
                    ApplicationContext.WriteFormat("Path not found {0}", path);
                    return ExitCode.NoOp;
                }
                // BeginUpdate and EndUpdate bracket the deletion and the wait; EndUpdate is
                // reached only if DeleteFile and WaitForCompletion return normally.
                AppHost.GetInstance().BeginUpdate();
                cloudService.DeleteFile(new ICloudItem[1] { cloudItem });
                ApplicationContext.WaitForCompletion();
                // The result comes from ApplicationContext after the wait, not from DeleteFile.
                result = ApplicationContext.GetExitCode();
                AppHost.GetInstance().EndUpdate(false);
            }
            else
            {
                ApplicationContext.WriteLine(Description, false);
                ApplicationContext.WriteLine(ApplicationContext.UsagePrefix + " delete cloud path", false);
                ApplicationContext.WriteLine("\tcloud\t" + ApplicationContext.CloudNames, false);
                ApplicationContext.WriteLine("\tpath\tPath to the source file or folder to delete", false);
            }
            return result;
        }

        public DeleteCommand()
        {
        }

        static DeleteCommand()
        {
            Description = "Deletes a file or a folder in a cloud server.";
            CommandName = "delete";
        }
    }
}
