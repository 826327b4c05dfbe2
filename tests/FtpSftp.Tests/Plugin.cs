using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CloudClient.Model;
using Xunit;

namespace FtpSftp.Tests
{
    /// <summary>The plug-in as the program joins it, and the transfers and dialogs the jobs go through.</summary>
    static class Plugin
    {
        /// <summary>Creates the provider as the program's PluginManager does (tests/Common/PluginLoader.cs).</summary>
        public static ICloudProvider Create(string name)
        {
            return global::Tests.Common.PluginLoader.CreateProvider(name) ?? throw new InvalidOperationException("no plug-in " + name);
        }

        public static void Upload(ICloudFolder folder, string name, byte[] data, DateTime modified)
        {
            AsyncCompletedEventArgs result = TryUpload(folder, name, data, modified);
            Assert.Null(result.Error);
            Assert.False(result.Cancelled);
        }

        /// <summary>Uploads as the program's upload task does (<paramref name="sent"/> runs once all is sent), and gives how it ended.</summary>
        public static AsyncCompletedEventArgs TryUpload(ICloudFolder folder, string name, byte[] data, DateTime modified, Action<IUploader> sent = null)
        {
            IUploader up = folder.CreateUploader(new MemoryStream(data), name, data.Length, modified, modified, "");
            AsyncCompletedEventArgs result = null;
            var done = new ManualResetEventSlim();
            up.UploadProgressChanged += (s, e) => { if (e.BytesTransferred == data.Length) sent?.Invoke(up); };
            up.UploadFileCompleted += (s, e) => { result = e; done.Set(); };
            Assert.True(up.StartUpload());
            Assert.True(done.Wait(60000));
            return result;
        }

        /// <summary>Downloads into a stream that already holds <paramref name="present"/>, from its end on.</summary>
        public static byte[] Download(ICloudFile file, byte[] present)
        {
            string error = null;
            IDownloader down = file.CreateDownloader(ref error);
            var output = new MemoryStream();
            output.Write(present, 0, present.Length);
            output.Write(new byte[] { 1, 2, 3 }, 0, 3); // a broken tail that the resume must drop
            AsyncCompletedEventArgs result = null;
            var done = new ManualResetEventSlim();
            down.DownloadFileCompleted += (s, e) => { result = e; done.Set(); };
            Assert.True(down.StartDownload(output, present.Length));
            Assert.True(done.Wait(60000));
            Assert.Null(result.Error);
            return output.ToArray();
        }

        /// <summary>
        /// Answers the next dialog of the given class as a user would: <paramref name="fill"/> runs on
        /// the dialog's thread, then the named button is clicked. The task tells whether one opened.
        /// </summary>
        public static Task<bool> Answer(string formClass, Action<Form> fill, string button)
        {
            return Task.Run(() =>
            {
                for (int i = 0; i < 300; i++)
                {
                    Form form = null;
                    try { form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formClass && f.Visible); }
                    catch (InvalidOperationException) { }
                    if (form != null)
                    {
                        form.Invoke((Action)(() => { fill(form); ((Button)Field(form, button)).PerformClick(); }));
                        return true;
                    }
                    Thread.Sleep(100);
                }
                return false;
            });
        }

        public static Control Field(Form form, string name)
        {
            return (Control)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
        }

        public static byte[] Bytes(int count, int seed)
        {
            var data = new byte[count];
            new Random(seed).NextBytes(data);
            return data;
        }
    }
}
