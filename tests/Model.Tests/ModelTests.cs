using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CloudClient.Model;
using Xunit;

namespace Model.Tests
{
    /// <summary>A provider and folder kept in memory: the listing a service would return.</summary>
    class MemoryProvider : ICloudProvider
    {
        public bool CaseInsensitive;
        public override Account AddAccount() { return null; }
        public override bool DoLogin(Account account) { return true; }
        public override bool Initialize() { return true; }
        public override bool RefreshQuota() { return true; }
        public override bool SupportsFeature(CloudFeatures value) { return value == CloudFeatures.CaseInsensitive && CaseInsensitive; }
    }

    class MemoryFile : ICloudFile
    {
        public MemoryFile(string name, string id, long size) { Name = name; Id = id; Size = size; }
        public override string FullPath { get { return Name; } }
        public override CloudResult Rename(string newName) { Name = newName; return true; }
        public override CloudResult Delete() { return true; }
        public override CloudResult Move(ICloudFolder destination) { return true; }
        public override CloudResult Copy(ICloudFolder destination) { return true; }
        public override void OpenInWebBrowser() { }
        public override string GetShareLink() { return null; }
        public override bool Touch(DateTime created, DateTime modified) { return true; }
        public override byte[] GetThumbnail() { return null; }
        public override IDownloader CreateDownloader(ref string error) { return null; }
        public override string GetDownloadUrl() { return null; }
    }

    class MemoryFolder : ICloudFolder
    {
        public List<ICloudFile> Listing = new List<ICloudFile>();
        public List<ICloudFolder> Folders = new List<ICloudFolder>();
        public int Refreshes;
        public bool Fails;
        public MemoryFolder(string name, ICloudProvider provider) { Name = name; CloudProvider = provider; }
        public override string FullPath { get { return Name; } }
        public override bool Refresh()
        {
            Refreshes++;
            if (Fails) return false;
            SetFiles(new List<ICloudFile>(Listing));
            SetSubDirectories(new List<ICloudFolder>(Folders));
            return true;
        }
        public override CloudResult CreateSubfolder(string name) { Folders.Add(new MemoryFolder(name, CloudProvider)); return true; }
        public override IUploader CreateUploader(Stream stream, string name, long size, DateTime created, DateTime modified, string extra = "") { return null; }
        public override CloudResult Rename(string newName) { return true; }
        public override CloudResult Delete() { return true; }
        public override CloudResult Move(ICloudFolder destination) { return true; }
        public override void OpenInWebBrowser() { }
        public override string GetShareLink() { return null; }
    }

    public class FolderTests
    {
        [Fact]
        public void LookupByNameLoadsOnceAndFollowsTheServiceCase()
        {
            var provider = new MemoryProvider();
            var root = new MemoryFolder("root", provider);
            root.Listing.Add(new MemoryFile("Report.txt", "1", 10));
            root.Folders.Add(new MemoryFolder("Docs", provider));

            Assert.NotNull(root.GetFileByName("Report.txt"));
            Assert.Null(root.GetFileByName("report.txt"));
            Assert.NotNull(root.GetSubfolderByName("Docs"));
            Assert.Equal(1, root.Refreshes);

            provider.CaseInsensitive = true;
            Assert.NotNull(root.GetFileByName("report.txt"));
            Assert.NotNull(root.GetSubfolderByName("docs"));
        }

        [Fact]
        public void FailedLoadGivesNoMatch()
        {
            var root = new MemoryFolder("root", new MemoryProvider()) { Fails = true };
            root.Listing.Add(new MemoryFile("a", "1", 1));
            Assert.Null(root.GetFileByName("a"));
            Assert.True(root.RefreshNeeded());
        }

        [Fact]
        public void RefreshMergesIntoTheItemsAlreadyHeld()
        {
            var root = new MemoryFolder("root", new MemoryProvider());
            root.Listing.Add(new MemoryFile("keep", "1", 1));
            root.Listing.Add(new MemoryFile("gone", "2", 2));
            root.Refresh();
            ICloudFile kept = root.GetFileByName("keep");

            root.Listing = new List<ICloudFile> { new MemoryFile("keep", "1b", 5), new MemoryFile("new", "3", 3) };
            root.ResetContent();
            Assert.True(root.RefreshNeeded());
            Assert.NotNull(root.GetFileByName("new"));

            Assert.Same(kept, root.GetFileByName("keep"));
            Assert.Equal("1b", kept.Id);
            Assert.Equal(5, kept.Size);
            Assert.Null(root.GetFileByName("gone"));
            Assert.Equal(2, root.Files.Count);
        }

        [Fact]
        public void FolderCopyGoesOnAfterAFailedSubfolder()
        {
            var provider = new MemoryProvider();
            var source = new MemoryFolder("src", provider);
            source.Folders.Add(new MemoryFolder("a", provider) { Fails = true });
            source.Folders.Add(new MemoryFolder("b", provider));
            var destination = new MemoryFolder("dest", provider);
            var copy = new MemoryFolder("src", provider);
            destination.Folders.Add(copy);

            Assert.False((bool)source.Copy(destination));
            Assert.Contains(copy.Folders, folder => folder.Name == "b");
        }
    }

    public class ResultTests
    {
        [Fact]
        public void ErrorResultIsFalseAndCarriesItsCode()
        {
            CloudResult error = new CloudResultError("denied");
            Assert.False(error);
            Assert.Equal(CloudResult.CloudResultCode.Error, error.ResultCode);
            Assert.Equal("denied", error.ResultInfo);
            CloudResult ok = true;
            Assert.True(ok.IsOk());
            Assert.Equal(CloudResult.CloudResultCode.Ok, ok.ResultCode);
        }
    }

    public class AccountTests
    {
        static XmlElement Save(Account account, bool raw)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<accounts/>");
            return raw ? account.ExportToXmlElementRaw(doc.DocumentElement) : account.ExportToXmlElement(doc.DocumentElement);
        }

        [Fact]
        public void PropertiesSavedToXmlAreReadBack()
        {
            var account = new Account { Name = "me", Provider = "FTP", DisplayName = "My FTP", Id = 7 };
            account.SetProperty("Port", 2121);
            account.SetProperty("Passive", true);
            account.SetProperty("Folders", new[] { "a", "b" });
            account.SetProperty("Key", new byte[] { 1, 2, 3 });

            var loaded = new Account();
            Assert.True(loaded.InitFromXmlNode(Save(account, true)));
            Assert.Equal("me", loaded.Name);
            Assert.Equal("FTP", loaded.Provider);
            Assert.Equal("My FTP", loaded.DisplayName);
            Assert.Equal(7u, loaded.Id);
            Assert.Equal(2121, loaded.GetProperty("Port", 0));
            Assert.True(loaded.GetPropertyBool("Passive", false));
            Assert.Equal(new[] { "a", "b" }, (string[])loaded.GetProperty("Folders", null));
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])loaded.GetProperty("Key", null));
        }

        [Fact]
        public void MissingPropertyGivesAndKeepsTheDefault()
        {
            var account = new Account();
            Assert.Equal("def", account.GetPropertyString("Host", "def"));
            Assert.Equal("def", account.GetPropertyString("Host", "other"));
            account.SetProperty("Host", null);
            Assert.Equal("other", account.GetPropertyString("Host", "other"));
        }

        [Fact]
        public void PasswordIsWrittenOnlyWhenKept()
        {
            var account = new Account { Name = "me", Provider = "FTP", Password = "secret" };
            Assert.Equal("", Save(account, true).GetAttribute("Password"));
            account.SavePassword = true;
            var loaded = new Account();
            loaded.InitFromXmlNode(Save(account, true));
            Assert.Equal("secret", loaded.Password);
            Assert.True(loaded.SavePassword);
        }
    }

    /// <summary>A segment of a parallel download (bytes 0-9, the end included) from a local server that serves the range asked.</summary>
    public class SegmentTests
    {
        static readonly byte[] Data = System.Text.Encoding.ASCII.GetBytes("0123456789");
        bool shortBody;

        [Fact]
        public void ASegmentSucceedsOnlyWithItsLastByteWritten()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    var c = listener.GetContext();
                    string[] range = c.Request.Headers["Range"].Substring(6).Split('-');
                    // With shortBody the body ends one byte before the end asked.
                    int from = int.Parse(range[0]), to = int.Parse(range[1]) + (shortBody ? 0 : 1);
                    c.Response.StatusCode = 206;
                    c.Response.ContentLength64 = to - from;
                    c.Response.OutputStream.Write(Data, from, to - from);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            using (var file = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite))
            {
                // Resumed with all but the last byte written.
                file.Write(Data, 0, 9);
                file.WriteByte(0);
                Assert.Equal(CloudClient.SegmentState.Success, Run(9, port, file));
                byte[] written = new byte[10];
                file.Position = 0;
                file.Read(written, 0, 10);
                Assert.Equal(Data, written);
                shortBody = true;
                Assert.Equal(CloudClient.SegmentState.Failed, Run(0, port, file));
            }
            listener.Close();
        }

        static CloudClient.SegmentState Run(long position, int port, FileStream file)
        {
            var segment = new FileDownload.Segments.SegmentDownloader(0, 9, position, (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://127.0.0.1:" + port + "/f"), null, file, null);
            var done = new System.Threading.ManualResetEventSlim();
            segment.Completed += delegate { done.Set(); };
            segment.Start();
            Assert.True(done.Wait(30000));
            return segment.State;
        }
    }
}
