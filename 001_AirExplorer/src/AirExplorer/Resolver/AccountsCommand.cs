using AirExplorer.Listeners;
using CloudClient.CmdLine;
using System.Collections.Generic;

namespace AirExplorer.Resolver
{
    class AccountsCommand
    {
        public static string Description = "Lists all the accounts defined in " + AppInfo.GetProductName() + ".";
        public static string Name = "accounts";

        // Lists the accounts defined in Air Explorer
        // Usage: airexplorer accounts show
        public static CmdError ReadSpecification(string instance)
        {
            // An empty or null parameter is treated the same as "show".
            CmdError retCode = CmdError.OK;

            // Check the second instance, can only be "show"
            if (instance != "show" && !string.IsNullOrEmpty(instance))
            {
                CommandLineDispatcher.PushItem("Unknown parameter {0}", instance);
                retCode = CmdError.ERROR;
            }
            else
            {
                var list = new List<string[]>();

                var header = new[] { "Cloud", "Alias", "Name", "Description" };
                var separator = new[] { "---------------", "---------------", "---------------", "---------------" };

                list.Add(header);
                list.Add(separator);

                // Adds one row per configured account, in the order the list holds them.
                foreach (CloudClient.Model.Account db in ZALRIZO.AccountManager.GetInstance().List)
                {
                    var arr = new[] { db.Provider, db.DisplayName, db.Name, db.Description };
                    list.Add(arr);
                }

                // Show each alias into it
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.RevertSpecification(list, 1), false);
            }

            return retCode;
        }
    }
}
