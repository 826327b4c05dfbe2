using System;
using System.IO;
using System.Linq;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;

namespace PCloud.Tests
{
    /// <summary>One stand-in for the whole class; its host is redirected once per process.</summary>
    public class PCloudFixture : IDisposable
    {
        public PCloudServer Server { get; private set; }

        public PCloudFixture()
        {
            Server = new PCloudServer(Path.Combine(Path.GetTempPath(), "pcloud-stub-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply(Server.Redirects);
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Server.Root, true);
        }
    }

    public class PCloudTests : IClassFixture<PCloudFixture>
    {
        private readonly PCloudServer server;

        public PCloudTests(PCloudFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>The trash root of an account that keeps the given auth token, as the program starts it.</summary>
        private RecycleBin Trash(string token)
        {
            Account account = new Account { Provider = "pCloud", Name = "user@example.com" };
            account.SetProperty("auth", Utils.ProtectString(token));
            ICloudProvider provider = PluginLoader.CreateProvider("pCloud");
            Assert.NotNull(provider);
            Assert.True(provider.DoLogin(account));
            Assert.True(provider.Initialize());
            return provider.Roots.OfType<RecycleBin>().Single();
        }

        private string Deleted(string path, byte[] content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(server.Root, path)));
            if (content != null) File.WriteAllBytes(Path.Combine(server.Root, path), content);
            else Directory.CreateDirectory(Path.Combine(server.Root, path));
            return server.MoveToTrash(path);
        }

        [Fact]
        public void TrashListsTheDeletedFilesAndFolders()
        {
            Deleted("Docs/list.txt", new byte[300]);
            Deleted("Docs/Old", null);
            RecycleBin trash = Trash(server.IssueToken());

            Assert.True(trash.Refresh());

            Assert.Equal(300, trash.Files.Single(f => f.Name == "list.txt").Size);
            Assert.Contains(trash.Files, f => f.Name == "Old");
        }

        [Fact]
        public void DeletingFromTheTrashRemovesTheItemForGood()
        {
            string id = Deleted("gone.txt", new byte[10]);
            RecycleBin trash = Trash(server.IssueToken());
            Assert.True(trash.Refresh());
            ICloudFile entry = trash.Files.Single(f => f.Name == "gone.txt");

            Assert.True(entry.Delete());

            Assert.False(Directory.Exists(Path.Combine(server.TrashPath, id)));
            Assert.DoesNotContain(entry, trash.Files);
        }

        [Fact]
        public void EmptyingTheTrashRemovesEverything()
        {
            Deleted("a/one.txt", new byte[1]);
            Deleted("two", null);
            RecycleBin trash = Trash(server.IssueToken());

            Assert.True(trash.Empty());

            Assert.Empty(Directory.GetFileSystemEntries(server.TrashPath));
            Assert.Empty(trash.Files);
        }

        [Fact]
        public void ATokenTheServiceRefusesIsReported()
        {
            string id = Deleted("kept.txt", new byte[5]);
            RecycleBin trash = Trash("not-issued");

            Assert.False(trash.Refresh());
            CloudResult result = trash.Empty();

            Assert.False(result);
            Assert.Equal("Log in failed.", result.ResultInfo);
            Assert.True(Directory.Exists(Path.Combine(server.TrashPath, id)));
        }
    }
}
