using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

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

        /// <summary>The provider of an account that keeps the given auth token, as the program starts it.</summary>
        private ICloudProvider Provider(string token)
        {
            Account account = new Account { Provider = "pCloud", Name = "user@example.com" };
            account.SetProperty("auth", Utils.ProtectString(token));
            ICloudProvider provider = PluginLoader.CreateProvider("pCloud");
            Assert.NotNull(provider);
            Assert.True(provider.DoLogin(account));
            Assert.True(provider.Initialize());
            return provider;
        }

        private RecycleBin Trash(string token)
        {
            return Provider(token).Roots.OfType<RecycleBin>().Single();
        }

        /// <summary>The account's top folder, listed.</summary>
        private ICloudFolder Top()
        {
            ICloudFolder top = Provider(server.IssueToken()).Roots.First(r => !(r is RecycleBin));
            Assert.True(top.Refresh());
            return top;
        }

        /// <summary>A new folder under Root with the given files (name, size), its path under Root.</summary>
        private string Folder(params object[] files)
        {
            string name = "f" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Path.Combine(server.Root, name));
            for (int i = 0; i < files.Length; i += 2) File.WriteAllBytes(Path.Combine(server.Root, name, (string)files[i]), Bytes((int)files[i + 1]));
            return name;
        }

        private static byte[] Bytes(int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            return data;
        }

        /// <summary>Fills the e-mail/password prompt the add-account opens, and accepts it.</summary>
        private static void AnswerLoginDialog(string password)
        {
            new Thread(() =>
            {
                for (int i = 0; i < 300; i++)
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FormSimpleLogin" && f.Visible);
                    if (form != null)
                    {
                        form.Invoke(new Action(() =>
                        {
                            foreach (var field in new[] { "textBoxUser", "textBoxPassword" })
                                ((TextBox)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = field == "textBoxUser" ? PCloudServer.Email : password;
                            ((Button)form.AcceptButton).PerformClick();
                        }));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void AddAccount_RefusesAWrongPassword_SignsInWithTheRightOne_AndReadsTheQuota()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("pCloud");
            AnswerLoginDialog("wrong");
            Assert.Null(provider.AddAccount());
            AnswerLoginDialog(PCloudServer.Password);
            Account account = provider.AddAccount();

            Assert.NotNull(account);
            Assert.True(provider.Initialize());
            Assert.Equal("", provider.Roots[0].Name);
            long used = new DirectoryInfo(server.Root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            Assert.Equal(PCloudServer.QuotaBytes, provider.Quota);
            Assert.Equal(PCloudServer.QuotaBytes - used, provider.Available);
        }

        [Fact]
        public void ListingShowsFoldersAndFiles()
        {
            string name = Folder("a.txt", 10, "b.bin", 2000);
            Directory.CreateDirectory(Path.Combine(server.Root, name, "Sub"));

            ICloudFolder folder = Top().GetSubfolderByName(name);

            Assert.True(folder.Refresh());
            Assert.Equal(new[] { "a.txt", "b.bin" }, folder.Files.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(2000, folder.GetFileByName("b.bin").Size);
            Assert.Equal("Sub", folder.SubDirectories.Single().Name);
            Assert.Equal("/" + name + "/Sub", folder.SubDirectories.Single().FullPath);
        }

        [Fact]
        public void CreatingAFolderMakesIt()
        {
            string name = Folder();
            ICloudFolder folder = Top().GetSubfolderByName(name);

            Assert.True(folder.CreateSubfolder("New one"));

            Assert.True(Directory.Exists(Path.Combine(server.Root, folder.Name, "New one")));
            Assert.NotNull(folder.GetSubfolderByName("New one"));
        }

        [Fact]
        public void RenamingAFileAndAFolder()
        {
            string name = Folder("old.txt", 5);
            Directory.CreateDirectory(Path.Combine(server.Root, name, "Dir"));
            ICloudFolder folder = Top().GetSubfolderByName(name);

            Assert.True(folder.GetFileByName("old.txt").Rename("new.txt"));
            Assert.True(folder.GetSubfolderByName("Dir").Rename("Dir2"));

            Assert.True(File.Exists(Path.Combine(server.Root, name, "new.txt")));
            Assert.True(Directory.Exists(Path.Combine(server.Root, name, "Dir2")));
            Assert.False(Directory.Exists(Path.Combine(server.Root, name, "Dir")));
        }

        [Fact]
        public void RenamingOntoATakenNameReportsTheServiceError()
        {
            string name = Folder("a.txt", 1, "b.txt", 2);

            CloudResult result = Top().GetSubfolderByName(name).GetFileByName("a.txt").Rename("b.txt");

            Assert.False(result);
            Assert.Equal("File or folder alredy exists.", result.ResultInfo);
            Assert.Equal(Bytes(1), File.ReadAllBytes(Path.Combine(server.Root, name, "a.txt")));
        }

        [Fact]
        public void MovingAFileAndAFolder()
        {
            string name = Folder("m.txt", 7);
            Directory.CreateDirectory(Path.Combine(server.Root, name, "Dir"));
            Directory.CreateDirectory(Path.Combine(server.Root, name, "Target"));
            ICloudFolder folder = Top().GetSubfolderByName(name);
            ICloudFolder target = folder.GetSubfolderByName("Target");
            Assert.True(target.Refresh());

            Assert.True(folder.GetFileByName("m.txt").Move(target));
            Assert.True(folder.GetSubfolderByName("Dir").Move(target));

            Assert.True(File.Exists(Path.Combine(server.Root, name, "Target", "m.txt")));
            Assert.True(Directory.Exists(Path.Combine(server.Root, name, "Target", "Dir")));
            Assert.Null(folder.GetFileByName("m.txt"));
            Assert.NotNull(target.GetFileByName("m.txt"));
        }

        [Fact]
        public void CopyingAFolderCopiesItsTree()
        {
            string name = Folder("c.txt", 9);
            Directory.CreateDirectory(Path.Combine(server.Root, name, "Src", "Inner"));
            File.WriteAllBytes(Path.Combine(server.Root, name, "Src", "Inner", "deep.bin"), Bytes(33));
            Directory.CreateDirectory(Path.Combine(server.Root, name, "Dest"));
            ICloudFolder folder = Top().GetSubfolderByName(name);
            ICloudFolder dest = folder.GetSubfolderByName("Dest");
            Assert.True(dest.Refresh());

            Assert.True(folder.GetFileByName("c.txt").Copy(dest));
            Assert.True(folder.GetSubfolderByName("Src").Copy(dest));

            Assert.Equal(Bytes(9), File.ReadAllBytes(Path.Combine(server.Root, name, "Dest", "c.txt")));
            Assert.Equal(Bytes(33), File.ReadAllBytes(Path.Combine(server.Root, name, "Dest", "Src", "Inner", "deep.bin")));
            Assert.True(File.Exists(Path.Combine(server.Root, name, "c.txt")));

            // A file in the destination holds the folder's name, so no target folder can be made.
            File.WriteAllBytes(Path.Combine(server.Root, name, "Dest", "Inner"), Bytes(2));
            Assert.True(dest.Refresh());
            Assert.False(folder.GetSubfolderByName("Src").GetSubfolderByName("Inner").Copy(dest));
        }

        [Fact]
        public void DeletingAFileAndAFolderPutsThemInTheTrash()
        {
            string name = Folder("d.txt", 4);
            Directory.CreateDirectory(Path.Combine(server.Root, name, "Dir"));
            ICloudFolder folder = Top().GetSubfolderByName(name);

            Assert.True(folder.GetFileByName("d.txt").Delete());
            Assert.True(folder.GetSubfolderByName("Dir").Delete());

            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(server.Root, name)));
            Assert.Empty(folder.Files);
            Assert.Empty(folder.SubDirectories);
            Assert.Contains(Directory.GetFiles(server.TrashPath, "d.txt", SearchOption.AllDirectories), f => true);
        }

        [Fact]
        public void UploadingStoresTheFile()
        {
            string name = Folder();
            ICloudFolder folder = Top().GetSubfolderByName(name);
            Assert.True(folder.Refresh());
            byte[] data = Bytes(200000);

            IUploader uploader = folder.CreateUploader(new MemoryStream(data), "up load.bin", data.Length, DateTime.Now, DateTime.Now, "");
            var done = new ManualResetEvent(false);
            Exception error = null;
            uploader.UploadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));

            Assert.Null(error);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(server.Root, folder.Name, "up load.bin")));
            Assert.Equal(data.Length, folder.GetFileByName("up load.bin").Size);
        }

        private static byte[] Download(ICloudFile file, byte[] already)
        {
            string error = "";
            IDownloader downloader = file.CreateDownloader(ref error);
            var output = new MemoryStream();
            output.Write(already, 0, already.Length);
            var done = new ManualResetEvent(false);
            Exception failure = null;
            downloader.DownloadFileCompleted += (s, e) => { failure = e.Error; done.Set(); };
            Assert.True(downloader.StartDownload(output, already.Length));
            Assert.True(done.WaitOne(60000));
            Assert.Null(failure);
            return output.ToArray();
        }

        [Fact]
        public void DownloadingWholeAndResumed()
        {
            string name = Folder("get.bin", 300000);
            ICloudFile file = Top().GetSubfolderByName(name).GetFileByName("get.bin");

            Assert.Equal(Bytes(300000), Download(file, new byte[0]));
            Assert.Equal(Bytes(300000), Download(file, Bytes(300000).Take(123456).ToArray()));
        }

        [Fact]
        public void SharingAFileGivesALinkToItsContent()
        {
            string name = Folder("shared.bin", 77);
            ICloudFile file = Top().GetSubfolderByName(name).GetFileByName("shared.bin");

            string link = file.GetShareLink();

            using (var client = new System.Net.WebClient())
                Assert.Equal(Bytes(77), client.DownloadData(link));
        }

        [Fact]
        public void AnImageGetsAThumbnailAndOtherFilesNone()
        {
            string name = Folder("pic.jpg", 64, "doc.txt", 64);
            File.WriteAllBytes(Path.Combine(server.Root, name, "pic.jpg"), new byte[] { 0xFF, 0xD8, 1, 2 });
            ICloudFolder folder = Top().GetSubfolderByName(name);

            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2 }, folder.GetFileByName("pic.jpg").GetThumbnail());
            Assert.Null(folder.GetFileByName("doc.txt").GetThumbnail());
        }

        [Fact]
        public void TheHashesComeFromTheService()
        {
            string name = Folder("h.bin", 500);
            ICloudFile file = Top().GetSubfolderByName(name).GetFileByName("h.bin");

            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                Assert.Equal(BitConverter.ToString(sha1.ComputeHash(Bytes(500))).Replace("-", "").ToLowerInvariant(), file.GetHash(HashEnum.SHA1).Value);
        }

        [Fact]
        public void RestoringFromTheTrashPutsTheItemBack()
        {
            string name = Folder();
            string id = Deleted(name + "/back.txt", new byte[12]);
            RecycleBin trash = Trash(server.IssueToken());
            Assert.True(trash.Refresh());
            var entry = (RecycleBinItem)trash.Files.Single(f => f.Name == "back.txt");

            CloudResult result = entry.Restore();

            Assert.True(result);
            Assert.Equal("/" + name + "/back.txt", result.ResultInfo);
            Assert.True(File.Exists(Path.Combine(server.Root, name, "back.txt")));
            Assert.False(Directory.Exists(Path.Combine(server.TrashPath, id)));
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
            RecycleBin trash = Trash(server.IssueToken());
            Account stale = new Account { Provider = "pCloud", Name = "user@example.com" };
            stale.SetProperty("auth", Utils.ProtectString("not-issued"));
            Assert.True(trash.CloudProvider.DoLogin(stale));

            Assert.False(trash.Refresh());
            CloudResult result = trash.Empty();

            Assert.False(result);
            Assert.Equal("Log in failed.", result.ResultInfo);
            Assert.True(Directory.Exists(Path.Combine(server.TrashPath, id)));
        }
    }
}
