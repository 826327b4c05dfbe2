using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using CloudClient.Model;
using OneDriveForBusiness.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Search.Tests
{
    /// <summary>
    /// The properties pages a plug-in hands out (versions, collaborators) in the properties windows the main window's
    /// cloud pane opens, against the SharePoint plug-in on its stand-in (stubs/Graph), which the test sets up and checks.
    /// </summary>
    public class PagesTests
    {
        readonly ICloudFolder library;
        readonly string disk;

        public PagesTests()
        {
            Env.SharePoint(out library);
            disk = Env.Server.DrivePath(library.Name);
        }

        static void Upload(ICloudFolder folder, string name, byte[] data)
        {
            var done = new ManualResetEvent(false);
            AsyncCompletedEventArgs result = null;
            IUploader uploader = folder.CreateUploader(new MemoryStream(data), name, data.Length, DateTime.Now, DateTime.Now, "");
            uploader.UploadFileCompleted += (s, e) => { result = e; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));
            Assert.Null(result.Error);
        }

        /// <summary>From the main window: the file's properties window (its Properties entry in the pane) and its versions tab.</summary>
        [Fact]
        public void FileProperties_VersionsTab_ListsDownloadsAndRestoresAVersion()
        {
            Upload(library, "v.txt", new byte[] { 1 });
            Upload(library, "v.txt", new byte[] { 2, 2 });
            string token = CloudClient.Export.Utils.UnProtectString(Env.NewAccount("SharePoint").GetPropertyString("OneDriveForBusiness.AccessToken", ""));
            string output = FtpTests.Run("versions", "https://graph.microsoft.com/=" + Env.Server.BaseUrl, Path.Combine(Path.GetTempPath(), "search-data-" + Guid.NewGuid().ToString("N")), token + " " + library.FullPath);
            Assert.Contains("2 B (2 bytes)", output);
            Assert.Contains("version 1", output);
            Assert.Contains("version 2", output);
            Assert.Contains("downloaded 1", output);
            Assert.Contains("restored", output);
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(disk, "v.txt")));
        }

        /// <summary>From the main window: the folder's properties window and its collaborators tab (add, change role, remove).</summary>
        [Fact]
        public void FolderProperties_CollaboratorsTab_AddsChangesAndRemoves()
        {
            Assert.True(library.CreateSubfolder("shared"));
            string token = CloudClient.Export.Utils.UnProtectString(Env.NewAccount("SharePoint").GetPropertyString("OneDriveForBusiness.AccessToken", ""));
            string output = FtpTests.Run("collaborators", "https://graph.microsoft.com/=" + Env.Server.BaseUrl, Path.Combine(Path.GetTempPath(), "search-data-" + Guid.NewGuid().ToString("N")), token + " " + library.FullPath);
            Assert.Contains("collaborator ann@stub.example user", output);
            Assert.Contains("collaborator bob@stub.example user", output);
            library.Refresh();
            ICloudFolder shared = library.GetSubfolderByName("shared");
            var people = (List<Collaborator>)shared.CloudProvider.GetCollaboratorsFor(shared).ResultObject;
            Assert.Equal("owner", people.Single(c => c.Email == "ann@stub.example").Role);
            Assert.DoesNotContain(people, c => c.Email == "bob@stub.example");
        }
    }
}
