using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CloudClient.Model;
using Xunit;

namespace OneDriveForBusiness.Tests
{
    /// <summary>The jobs of the SharePoint provider (and the OneDrive for Business base) against the Graph stand-in.</summary>
    public class SharePointTests
    {
        private readonly ICloudProvider provider;
        private readonly ICloudFolder library;
        private readonly string disk;

        public SharePointTests()
        {
            provider = Env.SharePoint(out library);
            disk = Env.Server.DrivePath(library.Name);
        }

        private ICloudFolder Folder(string name)
        {
            Directory.CreateDirectory(Path.Combine(disk, name));
            library.Refresh();
            return library.GetSubfolderByName(name);
        }

        private ICloudFile File(string name, byte[] data, ICloudFolder folder = null)
        {
            folder = folder ?? library;
            System.IO.File.WriteAllBytes(Path.Combine(disk, folder == library ? "" : folder.Name, name), data);
            folder.Refresh();
            return folder.GetFileByName(name);
        }

        private static bool Upload(ICloudFolder folder, string name, byte[] data)
        {
            var done = new ManualResetEvent(false);
            AsyncCompletedEventArgs result = null;
            IUploader uploader = folder.CreateUploader(new MemoryStream(data), name, data.Length, DateTime.Now, DateTime.Now, "");
            uploader.UploadFileCompleted += (s, e) => { result = e; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));
            return result.Error == null;
        }

        /// <summary>Downloads into a stream that already holds the first bytes (a resumed download), from their end.</summary>
        private static byte[] Download(IDownloader downloader, params byte[] existing)
        {
            var done = new ManualResetEvent(false);
            AsyncCompletedEventArgs result = null;
            var output = new MemoryStream();
            output.Write(existing, 0, existing.Length);
            downloader.DownloadFileCompleted += (s, e) => { result = e; done.Set(); };
            Assert.True(downloader.StartDownload(output, existing.Length));
            Assert.True(done.WaitOne(60000));
            Assert.Null(result.Error);
            return output.ToArray();
        }

        [Fact]
        public void BrowseListsTheLibrariesAndTheFolderContent()
        {
            Directory.CreateDirectory(Path.Combine(disk, "Sub"));
            System.IO.File.WriteAllText(Path.Combine(disk, "a.txt"), "abc");
            Assert.True(library.Refresh());
            Assert.Equal(new[] { "Sub" }, library.SubDirectories.Select(f => f.Name));
            Assert.Equal(3, library.GetFileByName("a.txt").Size);
            Assert.Equal(library.Name + "/Sub", library.GetSubfolderByName("Sub").FullPath);
        }

        [Fact]
        public void CreateSubfolderCreatesItOnTheService()
        {
            Assert.True(library.CreateSubfolder("New"));
            Assert.True(Directory.Exists(Path.Combine(disk, "New")));
            Assert.NotNull(library.GetSubfolderByName("New"));
        }

        [Fact]
        public void RenameRenamesFolderAndFile()
        {
            Assert.True(Folder("Old").Rename("Renamed"));
            Assert.True(File("a.txt", new byte[] { 1 }).Rename("b.txt"));
            Assert.True(Directory.Exists(Path.Combine(disk, "Renamed")));
            Assert.True(System.IO.File.Exists(Path.Combine(disk, "b.txt")));
            Assert.False(System.IO.File.Exists(Path.Combine(disk, "a.txt")));
        }

        [Fact]
        public void MoveMovesFileAndFolderIntoAnotherFolder()
        {
            ICloudFolder target = Folder("Target");
            ICloudFolder sub = Folder("Sub");
            Assert.True(File("a.txt", new byte[] { 1 }).Move(target));
            Assert.True(sub.Move(target));
            Assert.True(System.IO.File.Exists(Path.Combine(disk, "Target", "a.txt")));
            Assert.True(Directory.Exists(Path.Combine(disk, "Target", "Sub")));
            Assert.False(Directory.Exists(Path.Combine(disk, "Sub")));
        }

        [Fact]
        public void CopyCopiesFileAndFolderThroughTheCopyMonitor()
        {
            ICloudFolder target = Folder("Target");
            ICloudFolder sub = Folder("Sub");
            System.IO.File.WriteAllText(Path.Combine(disk, "Sub", "in.txt"), "x");
            Assert.True(File("a.txt", new byte[] { 1, 2 }).Copy(target));
            Assert.True(sub.Copy(target));
            Assert.Equal(new byte[] { 1, 2 }, System.IO.File.ReadAllBytes(Path.Combine(disk, "Target", "a.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(disk, "Target", "Sub", "in.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(disk, "a.txt")));
        }

        /// <summary>The copy job fails on the service (the target holds a file of that name): the copy fails.</summary>
        [Fact]
        public void CopyOntoAFileOfTheSameNameFails()
        {
            ICloudFolder target = Folder("Target");
            File("a.txt", new byte[] { 9 }, target);
            ICloudFile file = File("a.txt", new byte[] { 1 });
            var copy = System.Threading.Tasks.Task.Run(() => (bool)file.Copy(target));
            Assert.True(copy.Wait(60000));
            Assert.False(copy.Result);
            Assert.Equal(new byte[] { 9 }, System.IO.File.ReadAllBytes(Path.Combine(disk, "Target", "a.txt")));
        }

        [Fact]
        public void CopyOfAFolderThatTheServiceFailsIsReportedAsFailed()
        {
            ICloudFolder target = Folder("Target");
            Directory.CreateDirectory(Path.Combine(disk, "Target", "Sub"));
            ICloudFolder sub = Folder("Sub");
            var copy = System.Threading.Tasks.Task.Run(() => (bool)sub.Copy(target));
            Assert.True(copy.Wait(30000));
            Assert.False(copy.Result);
        }

        [Fact]
        public void DeleteRemovesFileAndFolder()
        {
            ICloudFolder sub = Folder("Sub");
            Assert.True(File("a.txt", new byte[] { 1 }).Delete());
            Assert.True(sub.Delete());
            Assert.Empty(Directory.GetFileSystemEntries(disk));
        }

        [Fact]
        public void UploadSendsTheFileInSessionSegments()
        {
            var data = new byte[5000000];
            new Random(1).NextBytes(data);
            Assert.True(Upload(library, "big.bin", data));
            Assert.Equal(data, System.IO.File.ReadAllBytes(Path.Combine(disk, "big.bin")));
            Assert.NotNull(library.GetFileByName("big.bin"));
        }

        [Fact]
        public void UploadOfAnEmptyFileUsesTheSimpleUploader()
        {
            Assert.True(Upload(library, "empty.txt", new byte[0]));
            Assert.Equal(0, new FileInfo(Path.Combine(disk, "empty.txt")).Length);
        }

        [Fact]
        public void DownloadResumesFromAnOffset()
        {
            ICloudFile file = File("a.bin", new byte[] { 1, 2, 3, 4, 5 });
            string error = null;
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, Download(file.CreateDownloader(ref error)));
            System.IO.File.WriteAllBytes(Path.Combine(disk, "a.bin"), new byte[] { 9, 9, 9, 4, 5 });
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, Download(file.CreateDownloader(ref error), 1, 2, 3));
        }

        [Fact]
        public void DownloadUrlAndShareLinkServeTheFile()
        {
            ICloudFile file = File("a.txt", new byte[] { 7, 8 });
            using (var client = new WebClient())
            {
                Assert.Equal(new byte[] { 7, 8 }, client.DownloadData(file.GetDownloadUrl()));
                Assert.Equal(new byte[] { 7, 8 }, client.DownloadData(file.GetShareLink()));
                System.IO.File.WriteAllText(Path.Combine(disk, "Sub.txt"), "s");
                Assert.StartsWith(Env.Server.BaseUrl + "s/", Folder("Sub").GetShareLink());
            }
        }

        [Fact]
        public void QuotaComesFromTheLargestDrive()
        {
            Assert.True(provider.RefreshQuota());
            Assert.Equal(Stubs.GraphServer.DriveTotal, provider.Quota);
            Assert.True(provider.Available > 0 && provider.Available <= provider.Quota);
        }

        [Fact]
        public void SearchFindsItemsByNameInTheLibraries()
        {
            Folder("Sub");
            System.IO.File.WriteAllText(Path.Combine(disk, "Sub", "needle-" + library.Name + ".txt"), "x");
            Assert.Equal(new[] { "needle-" + library.Name + ".txt" }, Search("needle-" + library.Name).Select(i => i.Name));
        }

        [Fact]
        public void SearchFindsATextWithASpace()
        {
            System.IO.File.WriteAllText(Path.Combine(disk, "annual report " + library.Name + ".txt"), "x");
            Assert.Equal(new[] { "annual report " + library.Name + ".txt" }, Search("report " + library.Name).Select(i => i.Name));
        }

        /// <summary>The provider's search for this text, once it has ended.</summary>
        private List<ICloudItem> Search(string text)
        {
            var found = new List<ICloudItem>();
            var done = new ManualResetEvent(false);
            var handler = new SearchHandler(text);
            handler.ResultsFound += (s, e) => { found.AddRange(e.CloudItems); if (e.SearchEnded) done.Set(); };
            provider.Search(handler);
            Assert.True(done.WaitOne(30000));
            return found;
        }

        [Fact]
        public void VersionsAreListedDownloadedAndRestored()
        {
            Assert.True(Upload(library, "v.txt", new byte[] { 1 }));
            Assert.True(Upload(library, "v.txt", new byte[] { 2, 2 }));
            ICloudFile file = library.GetFileByName("v.txt");
            var versions = (List<FileVersion>)file.GetVersions().ResultObject;
            Assert.Equal(2, versions.Count);
            FileVersion old = versions.Single(v => v.Size == 1);
            Assert.Equal(new byte[] { 1 }, Download(file.GetVersionDownloader(old)));
            Assert.True(file.RestoreVersion(old));
            Assert.Equal(new byte[] { 1 }, System.IO.File.ReadAllBytes(Path.Combine(disk, "v.txt")));
        }

        [Fact]
        public void CollaboratorsAreAddedChangedAndRemoved()
        {
            ICloudFolder sub = Folder("Shared");
            Assert.True(provider.AddCollaboratorForCloudItem(sub, "ann@stub.example", "read"));
            Collaborator ann = ((List<Collaborator>)provider.GetCollaboratorsFor(sub).ResultObject).Single(c => c.Email == "ann@stub.example");
            Assert.Equal("read", ann.Role);
            Assert.True(provider.ChangeCollaboratorRoleForCloudItem(sub, ann, "write"));
            Assert.Equal("write", ((List<Collaborator>)provider.GetCollaboratorsFor(sub).ResultObject).Single(c => c.Email == "ann@stub.example").Role);
            Assert.True(provider.RemoveCollaboratorForCloudItem(sub, ann));
            Assert.DoesNotContain(((List<Collaborator>)provider.GetCollaboratorsFor(sub).ResultObject), c => c.Email == "ann@stub.example");
        }

        [Fact]
        public void ThumbnailOfAnImageIsFetched()
        {
            using (var bitmap = new Bitmap(64, 64))
                bitmap.Save(Path.Combine(disk, "pic.png"), ImageFormat.Png);
            library.Refresh();
            byte[] thumb = library.GetFileByName("pic.png").GetThumbnail();
            using (var image = Image.FromStream(new MemoryStream(thumb)))
                Assert.Equal(48, image.Width);
        }

        [Fact]
        public void TouchSetsTheModifiedTime()
        {
            var when = new DateTime(2020, 5, 6, 7, 8, 9);
            Assert.True(File("a.txt", new byte[] { 1 }).Touch(when, when));
            Assert.Equal(when, System.IO.File.GetLastWriteTime(Path.Combine(disk, "a.txt")));
        }

        [Fact]
        public void AFailedRequestIsReported()
        {
            ICloudFile file = File("gone.txt", new byte[] { 1 });
            System.IO.File.Delete(Path.Combine(disk, "gone.txt"));
            CloudResult result = file.Rename("other.txt");
            Assert.False(result);
            Assert.Contains("itemNotFound", result.ResultInfo);
        }
    }

    public class LoginTests
    {
        [Fact]
        public void AnExpiredTokenIsRefreshed()
        {
            Account account = Env.NewAccount("SharePoint");
            account.SetProperty("OneDriveForBusiness.AccessToken", CloudClient.Export.Utils.ProtectString("stale"));
            account.SetProperty("OneDriveForBusiness.ExpireTime", DateTime.Now.AddMinutes(-1));
            ICloudProvider provider = Env.CreateProvider("SharePoint");
            Assert.True(provider.DoLogin(account));
            Assert.True(provider.Initialize());
            Assert.NotEqual("stale", CloudClient.Export.Utils.UnProtectString(account.GetPropertyString("OneDriveForBusiness.AccessToken", "")));
            Assert.True((DateTime)account.GetProperty("OneDriveForBusiness.ExpireTime", DateTime.MinValue) > DateTime.Now);
        }

        [Fact]
        public void ARefusedRefreshTokenFailsTheLogin()
        {
            Account account = Env.NewAccount("SharePoint");
            account.SetProperty("OneDriveForBusiness.ExpireTime", DateTime.Now.AddMinutes(-1));
            account.SetProperty("OneDriveForBusiness.RefreshToken", CloudClient.Export.Utils.ProtectString("revoked"));
            ICloudProvider provider = Env.CreateProvider("SharePoint");
            Assert.False(provider.DoLogin(account));
            Assert.Contains("400", provider.LastError);
        }

        [Fact]
        public void OneDriveForBusinessShowsTheOwnDriveWithItsQuota()
        {
            File.WriteAllText(Path.Combine(Env.Server.DrivePath(Stubs.GraphServer.PersonalDrive), "own-" + Guid.NewGuid().ToString("N") + ".txt"), "x");
            ICloudProvider provider = Env.CreateProvider("OneDrive For Business");
            Assert.True(provider.DoLogin(Env.NewAccount("OneDrive For Business")));
            Assert.True(provider.Initialize());
            Assert.Single(provider.Roots);
            Assert.Contains(provider.Roots[0].Files, f => f.Name.StartsWith("own-"));
            Assert.Equal(Stubs.GraphServer.DriveTotal, provider.Quota);
        }
    }
}
