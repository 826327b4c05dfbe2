/*
 * Pairs one item with the list it came from and a conflict choice, which starts as NotSelected
 * until set.
 */
using AirExplorer.Filter;
using AirExplorer.Lists;
using PrototypeCode = AirExplorer.Annotations.PrototypeCode;
namespace AirExplorer.Serialization
{
    class PrinterDispatcherSerializer
    {
        public PrototypeCode Source;
        public AccountTokenList bridgeDatabase;
        public CloudClient.ConflictOptions ruleDatabase;
        public PrinterDispatcherSerializer(AccountTokenList asset, PrototypeCode selection)
        {
            this.Source = selection;
            this.bridgeDatabase = asset;
            this.ruleDatabase = CloudClient.ConflictOptions.NotSelected;
        }
    }
}
