using CloudClient.Export;

// The renamed copy's log hub BridgeTokenLicense, which no file of the tree holds: the program's log
// (CloudClient.Export.Log) under another name, with the importance levels it inherits from it. Only the member the
// built callers use (the bandwidth tables' RequestCandidateProperty) is here.

namespace AirExplorer.Licensing
{
    internal class BridgeTokenLicense : Log
    {
        static readonly BridgeTokenLicense instance = new BridgeTokenLicense();

        public static BridgeTokenLicense CalcProducer()
        {
            return instance;
        }

        public void SearchProducer(LogImportance importance, string message)
        {
            Log.Instance.DoLog(importance, message);
        }
    }
}
