using System;
using System.Net;
using System.Text;
using AirExplorer.Resolver;
using AppConfiguration;

namespace AirExplorer.Cmd
{
    /// <summary>
    /// The command-line program's start: the console branch of the renamed copy's entry
    /// (AirExplorer/Licensing/Broadcaster.Main), on the program's settings as its own start reads them.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            AppSettings.GetInstance().configStore.Load();
            CloudClient.Export.ServiceRedirect.Apply(AppSettings.GetInstance().configStore.GetString("ServiceRedirects", ""));
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch
            {
            }
            try
            {
                Console.OutputEncoding = Encoding.UTF8;
            }
            catch
            {
            }
            // Opened without arguments (the menu passes "help"), the program shows its help.
            return (int)CommandLineDispatcher.RunSpecification(args.Length == 0 ? new[] { "help" } : args);
        }
    }
}
