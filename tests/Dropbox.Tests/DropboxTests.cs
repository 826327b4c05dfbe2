using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;

namespace Dropbox.Tests
{
    /// <summary>One stand-in for the class; the service's hosts point at it (process-wide, once).</summary>
    public class DropboxFixture : IDisposable
    {
        public DropboxServer Server { get; private set; }

        public DropboxFixture()
        {
            Server = new DropboxServer(Path.Combine(Path.GetTempPath(), "dropbox-stub-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply("https://api.dropbox.com/=" + Server.BaseUrl + ";https://api-content.dropbox.com/=" + Server.BaseUrl + ";https://www.dropbox.com/=" + Server.BaseUrl);
        }

        /// <summary>
        /// Creates the provider as the program's loader (AirExplorer.PluginManager.CreateProvider) does:
        /// the DLLs one folder below Plugins/, the ICloudProvider subclass whose PluginName is the
        /// account's provider. (Under the test host Application.StartupPath is the host's folder, so
        /// the Plugins/ folder beside the test assembly is scanned here.)
        /// </summary>
        public ICloudProvider CreateProvider()
        {
            foreach (string dir in Directory.GetDirectories(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins")))
                foreach (string dll in Directory.GetFiles(dir, "*.dll"))
                {
                    Type[] types;
                    try { types = System.Reflection.Assembly.LoadFile(dll).GetTypes(); }
                    catch { continue; } // as the loader does: a DLL that doesn't load is skipped
                    foreach (Type type in types)
                    {
                        var names = type.GetCustomAttributes(typeof(CloudClient.Plugins.PluginNameAttribute), false);
                        if (type.IsSubclassOf(typeof(ICloudProvider)) && names.Length > 0 && names[0].ToString() == "DropBox")
                            return (ICloudProvider)Activator.CreateInstance(type);
                    }
                }
            throw new InvalidOperationException("plug-in DropBox not found in Plugins/");
        }

        /// <summary>An account as the program keeps it, holding a token the stand-in issued.</summary>
        public Account NewAccount(string token)
        {
            var account = new Account { Provider = "DropBox", Name = "Stand-in User" };
            account.SetProperty("Token", Utils.ProtectString(token));
            return account;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Server.Root, true);
        }
    }

    public class DropboxTests : IClassFixture<DropboxFixture>
    {
        private readonly DropboxFixture fixture;
        private readonly string root;

        public DropboxTests(DropboxFixture fixture)
        {
            this.fixture = fixture;
            root = fixture.Server.Root;
        }

        private string OnServer(string path)
        {
            return Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>Logs in with a stored token and initializes, as the program does when it opens the account.</summary>
        private ICloudProvider Open()
        {
            var provider = fixture.CreateProvider();
            Assert.True(provider.DoLogin(fixture.NewAccount(fixture.Server.IssueToken())));
            Assert.True(provider.Initialize());
            return provider;
        }

        private ICloudFolder NewFolderOnServer(ICloudProvider provider, string name)
        {
            Directory.CreateDirectory(OnServer(name));
            var home = provider.Roots[0];
            Assert.True(home.Refresh());
            return home.GetSubfolderByName(name);
        }

        private static void Upload(ICloudFolder folder, string name, byte[] data, string state = "")
        {
            var done = new ManualResetEvent(false);
            AsyncCompletedEventArgs result = null;
            var uploader = folder.CreateUploader(new MemoryStream(data), name, data.Length, DateTime.Now, DateTime.Now, state);
            uploader.UploadFileCompleted += (s, e) => { result = e; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));
            Assert.Null(result.Error);
        }

        [Fact]
        public void InitializeReadsQuotaAndListsTheHomeFolder()
        {
            File.WriteAllBytes(OnServer("quota.bin"), new byte[1000]);
            Directory.CreateDirectory(OnServer("Listed"));

            var provider = Open();

            Assert.Equal(DropboxServer.QuotaBytes, provider.Quota);
            Assert.True(provider.Available <= DropboxServer.QuotaBytes - 1000);
            Assert.NotNull(provider.Roots[0].GetSubfolderByName("Listed"));
        }

        [Fact]
        public void CreateSubfolder()
        {
            var home = Open().Roots[0];
            Assert.True(home.CreateSubfolder("Created").IsOk());
            Assert.True(Directory.Exists(OnServer("Created")));
            Assert.NotNull(home.GetSubfolderByName("Created"));
        }

        // The service refuses a folder that already exists there but isn't listed yet: reported as a failure.
        [Fact]
        public void CreateSubfolderReportsRefusal()
        {
            var home = Open().Roots[0];
            Directory.CreateDirectory(OnServer("Taken"));
            Assert.False(home.CreateSubfolder("Taken").IsOk());
        }

        // A folder whose name holds a character that ends a URL's path ('#') opens like any other.
        [Fact]
        public void RefreshFolderWithHashInName()
        {
            var folder = NewFolderOnServer(Open(), "C# Projects");
            Directory.CreateDirectory(OnServer("C# Projects/Inner"));
            Assert.True(folder.Refresh());
            Assert.NotNull(folder.GetSubfolderByName("Inner"));
        }

        [Fact]
        public void RenameFolder()
        {
            var folder = NewFolderOnServer(Open(), "BeforeRename");
            Assert.True(folder.Rename("AfterRename").IsOk());
            Assert.True(Directory.Exists(OnServer("AfterRename")));
            Assert.False(Directory.Exists(OnServer("BeforeRename")));
        }

        [Fact]
        public void MoveFolder()
        {
            var provider = Open();
            var target = NewFolderOnServer(provider, "MoveTarget");
            var folder = NewFolderOnServer(provider, "Moving");
            Assert.True(folder.Move(target).IsOk());
            Assert.True(Directory.Exists(OnServer("MoveTarget/Moving")));
            Assert.False(Directory.Exists(OnServer("Moving")));
        }

        [Fact]
        public void CopyFolder()
        {
            var provider = Open();
            var target = NewFolderOnServer(provider, "CopyTarget");
            Directory.CreateDirectory(OnServer("Copied"));
            File.WriteAllText(OnServer("Copied/inside.txt"), "content");
            var folder = NewFolderOnServer(provider, "Copied");
            Assert.True(folder.Copy(target).IsOk());
            Assert.Equal("content", File.ReadAllText(OnServer("CopyTarget/Copied/inside.txt")));
            Assert.True(Directory.Exists(OnServer("Copied")));
        }

        [Fact]
        public void DeleteFolder()
        {
            var folder = NewFolderOnServer(Open(), "Deleted");
            Assert.True(folder.Delete().IsOk());
            Assert.False(Directory.Exists(OnServer("Deleted")));
        }

        [Fact]
        public void ShareLinkOfFolder()
        {
            var folder = NewFolderOnServer(Open(), "Shared");
            File.WriteAllText(OnServer("Shared/doc.txt"), "x");
            string link = folder.GetShareLink();
            Assert.StartsWith(fixture.Server.BaseUrl, link);
            Assert.Contains("doc.txt", new WebClient().DownloadString(link));
        }

        [Fact]
        public void SearchFindsFolders()
        {
            var provider = Open();
            Directory.CreateDirectory(OnServer("Deep/NeedleFolder"));
            var found = provider.Search("needle");
            Assert.Contains(found, item => item.Name == "NeedleFolder" && item is ICloudFolder);
        }

        [Fact]
        public void SimpleUploadBelowOneMiB()
        {
            var folder = NewFolderOnServer(Open(), "SimpleUp");
            var data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            Upload(folder, "small.bin", data);
            Assert.Equal(data, File.ReadAllBytes(OnServer("SimpleUp/small.bin")));
        }

        [Fact]
        public void ChunkedUploadFromOneMiB()
        {
            var folder = NewFolderOnServer(Open(), "ChunkedUp");
            var data = Enumerable.Range(0, 5 * 1024 * 1024 + 123).Select(i => (byte)(i * 7)).ToArray();
            Upload(folder, "large.bin", data);
            Assert.Equal(data, File.ReadAllBytes(OnServer("ChunkedUp/large.bin")));
        }

        // Resuming with the state an earlier attempt kept, after the service took part of the next
        // chunk before the connection dropped: it answers 400 with its own offset, and the upload
        // goes on from there.
        [Fact]
        public void ChunkedUploadResumesAtTheServiceOffset()
        {
            var folder = NewFolderOnServer(Open(), "ResumedUp");
            var data = Enumerable.Range(0, 9 * 1024 * 1024 + 123).Select(i => (byte)(i * 7)).ToArray();
            var wc = new WebClient();
            wc.Headers.Add("Authorization", "Bearer " + fixture.Server.IssueToken());
            string state = Encoding.UTF8.GetString(wc.UploadData(fixture.Server.BaseUrl + "1/chunked_upload", "PUT", data.Take(4194304).ToArray()));
            string id = (string)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(state)["upload_id"];
            wc.UploadData(fixture.Server.BaseUrl + "1/chunked_upload?upload_id=" + id + "&offset=4194304", "PUT", data.Skip(4194304).Take(1000000).ToArray());
            Upload(folder, "resumed.bin", data, state);
            Assert.Equal(data, File.ReadAllBytes(OnServer("ResumedUp/resumed.bin")));
        }

        // The sign-in window ends the browser session through wininet (the plug-in's dllmap to the stand-in)
        // and starts its browser when created, as the provider creates it on adding an account.
        [Fact]
        public void LoginFormIsCreated()
        {
            var type = fixture.CreateProvider().GetType().Assembly.GetType("CloudClientCloudDropBox.FormLoginDropBox");
            using (var form = (System.Windows.Forms.Form)Activator.CreateInstance(type))
                Assert.False(form.IsDisposed);
        }

        // A token the service no longer accepts: the home folder can't be read, so opening the
        // account fails instead of showing an empty drive.
        [Fact]
        public void RefusedTokenFailsInitialize()
        {
            string token = fixture.Server.IssueToken();
            fixture.Server.RevokeToken(token);
            var provider = fixture.CreateProvider();
            Assert.True(provider.DoLogin(fixture.NewAccount(token)));
            Assert.False(provider.Initialize());
        }
    }
}
