namespace AirExplorer.Core
{
    /// <summary>
    /// Called at the start of each sync-mode constructor (AirExplorer/Synchronization); no file of the
    /// tree holds the class or says what it checks. Only what compiles: it does nothing.
    /// </summary>
    internal static class RuntimeCheck
    {
        public static void Run()
        {
        }
    }
}
