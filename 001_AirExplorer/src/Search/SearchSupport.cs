using System.Diagnostics;

// What the version download form (RemoteFileOpener/OpenRemoteForm) names and no file of the tree holds.

namespace FileShell
{
    /// <summary>Opens a downloaded file with the program the system has for it.</summary>
    internal class ShellIntegration
    {
        static readonly ShellIntegration instance = new ShellIntegration();

        public static ShellIntegration GetInstance() { return instance; }

        public void OpenFile(string path)
        {
            Process.Start(path);
        }
    }
}

namespace Resources2
{
    /// <summary>Names the form resources (Search/FormResources.resx, a blank icon) for the designer's resource manager.</summary>
    internal class FormResources { }
}

namespace CloudClient.Properties
{
    /// <summary>The folder properties window's busy image (not in the tree: blank).</summary>
    internal static partial class Resources
    {
        internal static System.Drawing.Bitmap Loading { get { return Blank(16); } }
    }
}

/// <summary>The account's space figures changed (AirExplorer.Core.AccountManager.QuotaChanged).</summary>
internal delegate void QuotaChangedHandler();
