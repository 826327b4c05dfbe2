using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Model;
using OneDriveForBusiness.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Search.Tests
{
    /// <summary>
    /// The properties pages a plug-in hands out (versions, collaborators), shown as the properties window shows them,
    /// against the OneDrive for Business / SharePoint plug-in on its stand-in (stubs/Graph).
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

        static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>Shows the page in a window, as the properties window holds it.</summary>
        static Form Show(PropertiesPage page)
        {
            var form = new Form { Text = page.PageName };
            page.UserControl.Dock = DockStyle.Fill;
            form.Controls.Add(page.UserControl);
            form.Show();
            Application.DoEvents();
            return form;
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

        [Fact]
        public void VersionsPage_ListsDownloadsAndRestoresAVersion()
        {
            Upload(library, "v.txt", new byte[] { 1 });
            Upload(library, "v.txt", new byte[] { 2, 2 });
            ICloudFile file = library.GetFileByName("v.txt");
            var page = new VersionsPropertiesPage("Versions", file);
            Assert.Equal(VersionsPropertiesPage.PAGEIDVERSIONS, page.PageId);
            Show(page);
            ListView list = Field<ListView>(page.UserControl, "listViewCollaboratos");
            Assert.Equal(2, list.Items.Count);
            ListViewItem old = list.Items.Cast<ListViewItem>().Single(i => ((FileVersion)i.Tag).Size == 1);
            // Download: the form the menu entry opens, with the path the save dialog returns.
            string target = Path.Combine(Path.GetTempPath(), "version-" + Guid.NewGuid().ToString("N"));
            var form = new RemoteFileOpener.OpenRemoteForm();
            form.Show();
            Assert.True(form.BeginDownload(file.GetVersionDownloader((FileVersion)old.Tag), (FileVersion)old.Tag, target));
            for (int i = 0; i < 300 && !File.Exists(target); i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(target));

            old.Selected = true;
            Field<ToolStripMenuItem>(page.UserControl, "_restoreMenu").PerformClick();
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(disk, "v.txt")));
        }
    }
}
