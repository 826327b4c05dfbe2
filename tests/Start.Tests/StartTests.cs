using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Start.Tests
{
    /// <summary>
    /// The program's start as Program.Main joins it, each case from a clean per-user folder.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// This folder (the runner may load the test assembly from a shadow copy).
        /// </summary>
        static readonly string folder = Path.GetDirectoryName(new Uri(typeof(StartTests).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Runs Start.Tests.exe CASE from this folder with a new per-user folder; returns its output.
        /// </summary>
        static string Run(string name, out string dataFolder)
        {
            dataFolder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Start.Tests.exe") + "\" " + name);
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = dataFolder;
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), name + " did not end");
                Assert.True(process.ExitCode == 0, output + error);
                return output;
            }
        }

        [Fact]
        public void ContextCreatesMainWindowFromCleanSettings()
        {
            string data;
            string output;
            // The plug-ins stay aside: this is the program's own start, whatever the plug-ins hold.
            string plugins = Path.Combine(folder, "Plugins");
            Directory.Move(plugins, plugins + ".away");
            try
            {
                output = Run("context", out data);
            }
            finally
            {
                Directory.Move(plugins + ".away", plugins);
            }
            // No accounts yet: the main window opens the accounts dialog, which opens the provider list.
            Assert.Contains("windows 1 MainForm visible True", output);
            Assert.Contains("dialog FormAccounts", output);
            Assert.Contains("dialog AddAccountForm2", output);
            // Closing the window leaves no window and saves its state in the per-user settings file.
            Assert.Contains("windows 0", output);
            Assert.Contains("WindowWidth", File.ReadAllText(Path.Combine(data, "AirExplorer", "airexplorer.xml")));
        }

        [Fact]
        public void LanguageFileIsFound()
        {
            string data;
            Assert.Contains("localized True Explore", Run("language", out data));
        }

        [Fact]
        public void MissingLanguageFileLeavesTheKeys()
        {
            string data;
            Assert.Contains("localized False EXPLORE", Run("nolanguage", out data));
        }

        [Fact]
        public void LoaderReturnsThePluginsInPlugins()
        {
            string data;
            string output = Run("loader", out data);
            // Every plug-in folder is listed; each provider is created, but OneDrive's (part 018), whose
            // static fields are hidden strings.
            string[] lines = output.Split('\n').Where(line => line.StartsWith("plugin ")).Select(line => line.TrimEnd()).ToArray();
            Assert.True(lines.Length >= Directory.GetDirectories(Path.Combine(folder, "Plugins")).Length, output);
            Assert.All(lines.Where(line => line != "plugin OneDrive False"), line => Assert.EndsWith(" True", line));
        }

        [Fact]
        public void StartupPasswordCancelledOpensNoWindow()
        {
            string data;
            string output = Run("password", out data);
            Assert.Contains("dialog FormPasswordInitial", output);
            Assert.Contains("windows 0", output);
            Assert.DoesNotContain("MainForm", output);
        }

        [Fact]
        public void StartupPasswordStaysOpenAfterAWrongEntry()
        {
            string data;
            string output = Run("passwordretry", out data);
            // The wrong entry is warned of; the prompt stays and takes the right one, which opens the window.
            Assert.Contains("dialog MessageBoxForm", output);
            Assert.Contains("entries 2 windows 1", output);
        }
    }
}
