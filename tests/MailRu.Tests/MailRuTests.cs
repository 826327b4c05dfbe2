using System;
using System.IO;
using System.Linq;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

namespace MailRu.Tests
{
    /// <summary>One stand-in for the whole class; its hosts are redirected once per process.</summary>
    public class MailRuFixture : IDisposable
    {
        public MailRuServer Server { get; private set; }

        public MailRuFixture()
        {
            Server = new MailRuServer(Path.Combine(Path.GetTempPath(), "mailru-stub-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply(Server.Redirects);
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Server.Root, true);
        }
    }

    /// <summary>
    /// The folder jobs. The file entries of a listing, and every file job, upload and download,
    /// stop at the part's hidden strings, so these folders hold folders only.
    /// </summary>
    public class MailRuTests : IClassFixture<MailRuFixture>
    {
        private readonly MailRuServer server;

        public MailRuTests(MailRuFixture fixture)
        {
            server = fixture.Server;
        }

        private string Disk(string path) => Path.Combine(server.Root, path);

        /// <summary>An account as the program keeps it: the mail address and the password, protected.</summary>
        private static Account MailRuAccount(string password)
        {
            Account account = new Account { Provider = "Mail.ru", Name = MailRuServer.User };
            account.SetProperty("Username", Utils.ProtectString(MailRuServer.User));
            account.SetProperty("Password", Utils.ProtectString(password));
            return account;
        }

        private ICloudProvider SignedIn()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("Mail.ru");
            Assert.True(provider.DoLogin(MailRuAccount(MailRuServer.Password)));
            Assert.True(provider.Initialize());
            return provider;
        }

        /// <summary>Signs in, starts the account and returns the loaded top folder of the given name.</summary>
        private ICloudFolder Folder(string name)
        {
            ICloudFolder folder = SignedIn().Roots.Single().GetSubfolderByName(name);
            Assert.True(folder.Refresh());
            return folder;
        }

        [Fact]
        public void SignInTakesTheMailAddressAndPasswordAndRefusesAWrongPassword()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("Mail.ru");
            Assert.False(provider.DoLogin(MailRuAccount("wrong")));
            Assert.NotNull(provider.LastError);

            Assert.True(provider.DoLogin(MailRuAccount(MailRuServer.Password)));
        }

        [Fact]
        public void StartReadsTheSpace()
        {
            Directory.CreateDirectory(Disk("quota"));
            File.WriteAllBytes(Disk("quota/q.bin"), new byte[777]);
            long used = Directory.GetFiles(server.Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);

            ICloudProvider provider = SignedIn();
            Assert.Equal(MailRuServer.QuotaBytes, provider.Quota);
            Assert.Equal(MailRuServer.QuotaBytes - used, provider.Available);
        }

        [Fact]
        public void BrowseListsTheRootAndAFolder()
        {
            Directory.CreateDirectory(Disk("browse/a"));
            Directory.CreateDirectory(Disk("browse/b"));

            ICloudProvider provider = SignedIn();
            ICloudFolder folder = provider.Roots.Single().GetSubfolderByName("browse");
            Assert.True(folder.Refresh());

            Assert.Equal("WebDAV - " + MailRuServer.User + " - https://cloud.mail.ru", provider.Roots.Single().Name);
            Assert.Equal("/browse", folder.Id);
            Assert.Equal(new[] { "/browse/a", "/browse/b" }, folder.SubDirectories.Select(f => f.Id).ToArray());
        }

        [Fact]
        public void CreateFolder()
        {
            Directory.CreateDirectory(Disk("create"));

            Assert.True(Folder("create").CreateSubfolder("new"));

            Assert.True(Directory.Exists(Disk("create/new")));
        }

        [Fact]
        public void RenameFolderMovesItsSubfoldersAlong()
        {
            Directory.CreateDirectory(Disk("rename/old/inner"));
            ICloudFolder old = Folder("rename").GetSubfolderByName("old");
            Assert.True(old.Refresh());

            Assert.True(old.Rename("renamed"));

            Assert.True(Directory.Exists(Disk("rename/renamed/inner")));
            Assert.Equal("/rename/renamed/inner", old.SubDirectories.Single().Id);
        }

        [Fact]
        public void MoveFolder()
        {
            Directory.CreateDirectory(Disk("move/a"));
            Directory.CreateDirectory(Disk("move/b"));
            ICloudFolder parent = Folder("move");
            ICloudFolder a = parent.GetSubfolderByName("a");

            Assert.True(a.Move(parent.GetSubfolderByName("b")));

            Assert.True(Directory.Exists(Disk("move/b/a")));
            Assert.False(Directory.Exists(Disk("move/a")));
            Assert.Equal("/move/b/a", a.Id);
        }

        [Fact]
        public void CopyFolder()
        {
            Directory.CreateDirectory(Disk("copy/a/inner"));
            Directory.CreateDirectory(Disk("copy/b"));
            ICloudFolder parent = Folder("copy");

            Assert.True(parent.GetSubfolderByName("a").Copy(parent.GetSubfolderByName("b")));

            Assert.True(Directory.Exists(Disk("copy/b/a/inner")));
            Assert.True(Directory.Exists(Disk("copy/a/inner")));
        }

        [Fact]
        public void DeleteFolder()
        {
            Directory.CreateDirectory(Disk("delete/gone"));
            ICloudFolder parent = Folder("delete");

            Assert.True(parent.GetSubfolderByName("gone").Delete());

            Assert.False(Directory.Exists(Disk("delete/gone")));
            Assert.Empty(parent.SubDirectories);
        }

        [Fact]
        public void ShareLinkOfAFolder()
        {
            Directory.CreateDirectory(Disk("share/pub"));

            string link = Folder("share").GetSubfolderByName("pub").GetShareLink();

            Assert.Equal("https://cloud.mail.ru/public/" + server.LinkOf("/share/pub"), link);
        }

        [Fact]
        public void ARefusedRequestIsReportedAndChangesNothing()
        {
            Directory.CreateDirectory(Disk("refused/a"));
            Directory.CreateDirectory(Disk("refused/b"));

            Assert.False(Folder("refused").GetSubfolderByName("a").Rename("b"));

            Assert.True(Directory.Exists(Disk("refused/a")));
        }
    }
}
