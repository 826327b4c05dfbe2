using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FtpSftp.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scheduler.Tests
{
    /// <summary>
    /// The scheduler's jobs as the program joins them, each case in a process of its own from a per-user folder and a
    /// task store (the TaskScheduler replacement's file) of its own; the store is checked afterwards.
    /// </summary>
    public class SchedulerTests
    {
        static readonly string folder = Path.GetDirectoryName(new Uri(typeof(SchedulerTests).Assembly.CodeBase).LocalPath);

        /// <summary>Runs Scheduler.Tests.exe CASE with a new per-user folder (holding these accounts) and task store; returns its output and the store.</summary>
        static string Run(string name, out XElement store, params string[] accounts)
        {
            return Run(name, out store, out string data, accounts);
        }

        static string Run(string name, out XElement store, out string data, params string[] accounts)
        {
            data = Path.Combine(Path.GetTempPath(), "scheduler-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "AirExplorer"));
            if (accounts.Length > 0)
            {
                File.WriteAllText(Path.Combine(data, "AirExplorer", "Accounts.xml"), "<?xml version=\"1.0\"?>\n<CloudAccounts version=\"1.0\"><accounts>" + string.Concat(accounts) + "</accounts></CloudAccounts>");
            }
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Scheduler.Tests.exe") + "\" " + name);
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = data;
            info.EnvironmentVariables["TASKSCHEDULER_STORE"] = Path.Combine(data, "tasks.xml");
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), name + " did not end");
                Assert.True(process.ExitCode == 0, output + error);
                store = File.Exists(Path.Combine(data, "tasks.xml")) ? XElement.Load(Path.Combine(data, "tasks.xml")) : new XElement("Tasks");
                return output;
            }
        }

        static XElement Task(XElement store, string name)
        {
            return store.Elements("Task").Single(task => (string)task.Attribute("Path") == "AirExplorer\\" + name);
        }

        static XElement Exec(XElement task)
        {
            return task.Element("Actions").Element("Exec");
        }

        [Fact]
        public void View_SchedulerButton_ShowsTheStoredTasks()
        {
            string output = Run("view", out XElement store);
            Assert.Contains("saved True", output);
            Assert.Contains("view visible True rows Nightly,Ready", output);
        }

        [Fact]
        public void Create_FromSavedSync_SchedulesTheCommandLineProgramWithTheSync()
        {
            string output = Run("savedsync", out XElement store);
            Assert.Contains("saved True", output);
            XElement task = Task(store, "Nightly");
            Assert.Equal(Path.Combine(folder, "AirExplorerCmd.exe"), (string)Exec(task).Attribute("Path"));
            Assert.StartsWith("runscheduledtask ", (string)Exec(task).Attribute("Arguments"));
            Assert.Equal("InteractiveToken", (string)task.Element("LogonType"));
            Assert.Contains("decoded runsavedsync|Photos|", output);
            Assert.Contains("loaded Sync Photos True", output);
        }

        [Fact]
        public void ScheduleThisTask_OnAFinishedUpload_OpensTheEditorOnItThenTheView()
        {
            using (FtpServer ftp = new FtpServer())
            {
                Directory.CreateDirectory(ftp.Disk("Backups"));
                string output = Run("transfer " + ftp.Port, out XElement store);
                Assert.Contains("dialog FormTaskEditor", output);
                Assert.Contains("editor LOCAL backup - FTP ROOT/Backups", output);
                Assert.Contains("saved True", output);
                Assert.Contains("scheduler shown True", output);
                Assert.Contains("copy from other True to True", output);
                Assert.NotNull(Task(store, "Upload report"));
            }
        }

        /// <summary>The task names the account by the Id it gets in the store, which the command-line program reads again; the
        /// local file and the account's folder are picked in the editor's pickers; encrypted, it stays so when edited again.</summary>
        [Fact]
        public void Upload_ToAnFtpAccount_RunsThroughTheCommandLineProgram()
        {
            using (FtpServer ftp = new FtpServer())
            {
                string local = Path.Combine(Path.GetTempPath(), "scheduler-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(local, "report");
                Directory.CreateDirectory(ftp.Disk("reports"));
                string output = Run("upload " + local + " " + ftp.Port, out XElement store);
                Assert.Contains("saved True LOCAL airtest@127.0.0.1 - FTP ROOT/reports", output);
                Assert.Contains("ended 0", output);
                Assert.NotEqual("report", File.ReadAllText(ftp.Disk("reports/" + Path.GetFileName(local) + ".cloudencoded")));
            }
        }

        [Fact]
        public void EditTriggers_WeeklyOnTwoDaysEverySecondWeek_IsStored()
        {
            string output = Run("triggers", out XElement store);
            Assert.Contains("dialog ContainerObserverSchema", output);
            Assert.Contains("schedule At 07:30 every Monday Wednesday every 2 weeks", output);
            XElement trigger = Task(store, "Weekly").Element("Triggers").Elements().Single();
            Assert.Equal("WeeklyTrigger", trigger.Name.LocalName);
            Assert.Equal("10", (string)trigger.Attribute("Days"));
            Assert.Equal("2", (string)trigger.Attribute("Interval"));
            Assert.Contains("next 2030-01-07 07:30", output);
        }

        [Fact]
        public void EnableDisable_DisabledTaskCannotBeRunNow()
        {
            string output = Run("enable", out XElement store);
            Assert.Contains("enabled False rows Nightly,Disabled runnow False", output);
            Assert.Contains("enabled True rows Nightly,Ready runnow True", output);
            Assert.Equal("true", (string)Task(store, "Nightly").Attribute("Enabled"));
        }

        [Fact]
        public void Delete_SelectedTask_IsRemovedFromTheStore()
        {
            string output = Run("delete", out XElement store);
            Assert.Contains("rows Weekly,Ready", output);
            Assert.Equal(new[] { "AirExplorer\\Weekly" }, store.Elements("Task").Select(task => (string)task.Attribute("Path")));
        }

        [Fact]
        public void RunNow_StartsTheCommandLineProgramWithTheTaskArguments()
        {
            string output = Run("runnow", out XElement store, out string data);
            Assert.Contains("ended True", output);
            XElement task = Task(store, "Nightly");
            Assert.Equal((string)Exec(task).Attribute("Path") + " " + (string)Exec(task).Attribute("Arguments"), (string)task.Attribute("LastRunCommand"));
            Assert.NotEqual(DateTime.MinValue, DateTime.Parse((string)task.Attribute("LastRun")));
            // The command-line program decoded the task's arguments: it writes to the log file they name.
            Assert.True(File.Exists(Path.Combine(data, "AirExplorer", "Logs", "ScheduledTasksLog-" + DateTime.Now.ToString("yyyyMMdd") + "-Nightly.txt")));
        }

        [Fact]
        public void Rules_DefaultSchedule_VerbPerAccounts_EditedTaskRefused_WeeklyNeedsADay_LogonNeedsNoPassword()
        {
            string output = Run("rules", out XElement store);
            Assert.Contains("default Daily 01:00", output);
            Assert.Contains("saved True upload|/from|5|/to", output);
            Assert.Contains("saved True download|5|/from|/to", output);
            Assert.Contains("saved True transfer|5|/from|7|/to", output);
            Assert.Contains("saved True copy|5|/from|/to|/S", output);
            Assert.Contains("edited True", output);
            Assert.Contains("weekly without a day open True", output);
            Assert.Contains("logon saved True InteractiveToken", output);
            Assert.DoesNotContain("dialog InputBox", output);
        }

        [Fact]
        public void Licence_OkWithoutLicence_ShowsProDialogAndSavesNothing()
        {
            string output = Run("licence", out XElement store);
            Assert.Contains("dialog ServiceRequest", output);
            Assert.Contains("tasks 0", output);
        }
    }
}
