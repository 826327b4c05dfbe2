using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using Stubs;
using Xunit;

namespace YandexDisk.Tests
{
    /// <summary>The stand-in for the run, the hosts pointed at it, and the plug-in created as PluginManager does.</summary>
    public static class Env
    {
        public static readonly YandexDiskServer Server;

        static Env()
        {
            Server = new YandexDiskServer(Path.Combine(Path.GetTempPath(), "yandex-014-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply("https://cloud-api.yandex.net/=" + Server.BaseUrl + ";https://oauth.yandex.ru/=" + Server.BaseUrl);
        }

        public static ICloudProvider CreateProvider(string name)
        {
            foreach (string dir in Directory.GetDirectories(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins")))
                foreach (string dll in Directory.GetFiles(dir, "*.dll"))
                {
                    Type[] types;
                    try { types = Assembly.LoadFile(dll).GetTypes(); }
                    catch { continue; } // as PluginManager: a DLL that does not load is skipped
                    foreach (Type type in types)
                        if (type.IsSubclassOf(typeof(ICloudProvider)))
                        {
                            object[] a = type.GetCustomAttributes(typeof(PluginNameAttribute), false);
                            if (a.Length > 0 && a[0].ToString() == name)
                                return (ICloudProvider)Activator.CreateInstance(type);
                        }
                }
            return null;
        }

        /// <summary>An account as the program keeps it, with tokens the stand-in issued through its OAuth code flow.</summary>
        public static Account NewAccount()
        {
            var request = (HttpWebRequest)WebRequest.Create(Server.BaseUrl + "authorize?response_type=code&client_id=YOUR_CLIENT_ID&state=1&redirect_uri=" + Uri.EscapeDataString("https://oauth.yandex.ru/verification_code"));
            request.AllowAutoRedirect = false;
            string code;
            using (var response = request.GetResponse())
                code = Regex.Match(response.Headers["Location"], "&code=([^&]+)").Groups[1].Value;
            string json;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                json = client.UploadString(Server.BaseUrl + "token", "grant_type=authorization_code&code=" + code + "&client_id=" + YandexDiskServer.ClientId + "&client_secret=" + YandexDiskServer.ClientSecret);
            }
            var tokens = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            var account = new Account { Name = YandexDiskServer.Login, Provider = "Yandex" };
            account.SetProperty("access_token", Utils.ProtectString((string)tokens["access_token"]));
            account.SetProperty("expire_time", DateTime.Now.AddSeconds(Convert.ToInt64(tokens["expires_in"])));
            account.SetProperty("refresh_token", Utils.ProtectString((string)tokens["refresh_token"]));
            return account;
        }
    }

    public class YandexTests
    {
        private readonly ICloudProvider provider;
        private readonly ICloudFolder folder;
        private readonly string disk;

        /// <summary>Each test works in a folder of its own under the disk root.</summary>
        public YandexTests()
        {
            provider = Env.CreateProvider("Yandex");
            Assert.True(provider.DoLogin(Env.NewAccount()));
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            disk = Path.Combine(Env.Server.Root, name);
            Directory.CreateDirectory(disk);
            Assert.True(provider.Initialize());
            folder = provider.Roots[0].GetSubfolderByName(name);
            Assert.True(folder.Refresh());
        }

        private ICloudFolder Sub(string name)
        {
            Directory.CreateDirectory(Path.Combine(disk, name));
            Assert.True(folder.Refresh());
            return folder.GetSubfolderByName(name);
        }

        [Fact]
        public void QuotaAndLoginComeFromTheDisk()
        {
            File.WriteAllBytes(Path.Combine(disk, "q.bin"), new byte[100]);
            Assert.True(provider.RefreshQuota());
            Assert.Equal(YandexDiskServer.DiskTotal, provider.Quota);
            Assert.True(provider.Available <= YandexDiskServer.DiskTotal - 100);
            Assert.Equal(2, provider.Roots.Count);
        }

        [Fact]
        public void BrowseListsSubfolders()
        {
            Sub("A");
            Sub("B");
            Assert.Equal(new[] { "A", "B" }, folder.SubDirectories.Select(f => f.Name).OrderBy(n => n));
        }

        [Fact]
        public void CreateSubfolderCreatesIt()
        {
            Assert.True(folder.CreateSubfolder("New"));
            Assert.True(Directory.Exists(Path.Combine(disk, "New")));
        }

        [Fact]
        public void RenameMoveAndCopyAFolder()
        {
            ICloudFolder target = Sub("Target");
            Assert.True(Sub("Old").Rename("Renamed"));
            Assert.True(Directory.Exists(Path.Combine(disk, "Renamed")));
            Assert.True(folder.GetSubfolderByName("Renamed").Copy(target));
            Assert.True(Directory.Exists(Path.Combine(disk, "Target", "Renamed")));
            ICloudFolder other = Sub("Other");
            Assert.True(folder.GetSubfolderByName("Renamed").Move(other));
            Assert.True(Directory.Exists(Path.Combine(disk, "Other", "Renamed")));
            Assert.False(Directory.Exists(Path.Combine(disk, "Renamed")));
        }

        [Fact]
        public void DeleteMovesTheFolderToTheTrashAndEmptyingTheTrashRemovesIt()
        {
            Assert.True(Sub("Gone").Delete());
            Assert.False(Directory.Exists(Path.Combine(disk, "Gone")));
            Assert.Contains(Directory.GetDirectories(Env.Server.TrashPath), d => Path.GetFileName(d).StartsWith("Gone_"));
            Assert.True(((RecycleBin)provider.Roots[1]).Empty());
            Assert.Empty(Directory.GetFileSystemEntries(Env.Server.TrashPath));
        }

        [Fact]
        public void ShareLinkPublishesTheFolder()
        {
            Assert.StartsWith(Env.Server.BaseUrl + "d/", Sub("Pub").GetShareLink());
        }

        [Fact]
        public void UploadStoresTheFile()
        {
            var data = new byte[300000];
            new Random(2).NextBytes(data);
            var done = new ManualResetEvent(false);
            AsyncCompletedEventArgs result = null;
            IUploader uploader = folder.CreateUploader(new MemoryStream(data), "up.bin", data.Length, DateTime.Now, DateTime.Now, "");
            uploader.UploadFileCompleted += (s, e) => { result = e; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));
            Assert.Null(result.Error);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(disk, "up.bin")));
        }

        private ICloudFile Put(string name, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(disk, name), data);
            Assert.True(folder.Refresh());
            return folder.GetFileByName(name);
        }

        [Fact]
        public void ListingShowsFilesWithSizeAndMd5()
        {
            var data = new byte[1234];
            new Random(3).NextBytes(data);
            ICloudFile file = Put("l.bin", data);
            Assert.Equal(1234, file.Size);
            using (var md5 = System.Security.Cryptography.MD5.Create())
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant(), file.GetHash(HashEnum.MD5).Value);
        }

        [Fact]
        public void DownloadWholeAndResumed()
        {
            var data = new byte[200000];
            new Random(4).NextBytes(data);
            ICloudFile file = Put("d.bin", data);
            foreach (int already in new[] { 0, 76543 })
            {
                string error = "";
                IDownloader downloader = file.CreateDownloader(ref error);
                var output = new MemoryStream();
                output.Write(data, 0, already);
                var done = new ManualResetEvent(false);
                Exception failure = null;
                downloader.DownloadFileCompleted += (s, e) => { failure = e.Error; done.Set(); };
                Assert.True(downloader.StartDownload(output, already));
                Assert.True(done.WaitOne(60000));
                Assert.Null(failure);
                Assert.Equal(data, output.ToArray());
            }
        }

        [Fact]
        public void RenameMoveAndCopyAFile()
        {
            ICloudFolder target = Sub("Target");
            ICloudFolder other = Sub("Other");
            ICloudFile file = Put("f.txt", new byte[] { 1, 2, 3 });
            Assert.True(file.Rename("g.txt"));
            Assert.True(File.Exists(Path.Combine(disk, "g.txt")));
            Assert.True(file.Copy(target));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(disk, "Target", "g.txt")));
            Assert.True(file.Move(other));
            Assert.True(File.Exists(Path.Combine(disk, "Other", "g.txt")));
            Assert.False(File.Exists(Path.Combine(disk, "g.txt")));
        }

        [Fact]
        public void DeleteMovesTheFileToTheTrashAndRestoreBringsItBack()
        {
            Assert.True(Put("back.txt", new byte[12]).Delete());
            Assert.False(File.Exists(Path.Combine(disk, "back.txt")));
            var trash = (RecycleBin)provider.Roots[1];
            Assert.True(trash.Refresh());
            var entry = (RecycleBinItem)trash.Files.Single(f => f.Name == "back.txt");
            Assert.True(entry.Restore());
            Assert.True(File.Exists(Path.Combine(disk, "back.txt")));
        }

        [Fact]
        public void ShareLinkPublishesTheFile()
        {
            ICloudFile file = Put("s.bin", new byte[] { 9, 8, 7 });
            using (var client = new WebClient())
                Assert.Equal(new byte[] { 9, 8, 7 }, client.DownloadData(file.GetShareLink()));
        }

        [Fact]
        public void AnImageGetsAThumbnailAndOtherFilesNone()
        {
            using (var picture = new System.Drawing.Bitmap(400, 200))
                picture.Save(Path.Combine(disk, "pic.png"), System.Drawing.Imaging.ImageFormat.Png);
            Put("doc.txt", new byte[10]);
            using (var thumbnail = System.Drawing.Image.FromStream(new MemoryStream(folder.GetFileByName("pic.png").GetThumbnail())))
                Assert.Equal(150, thumbnail.Width);
            Assert.Null(folder.GetFileByName("doc.txt").GetThumbnail());
        }

        [Fact]
        public void AFailedRequestIsReported()
        {
            ICloudFolder sub = Sub("Gone");
            Directory.Delete(Path.Combine(disk, "Gone"));
            CloudResult result = sub.Rename("Other");
            Assert.False(result);
            Assert.Contains("404", result.ResultInfo);
        }

        [Fact]
        public void AnExpiredTokenIsRefreshed()
        {
            Account account = Env.NewAccount();
            account.SetProperty("access_token", Utils.ProtectString("stale"));
            account.SetProperty("expire_time", DateTime.Now.AddMinutes(-1));
            ICloudProvider p = Env.CreateProvider("Yandex");
            Assert.True(p.DoLogin(account));
            Assert.True(p.RefreshQuota());
            Assert.NotEqual("stale", Utils.UnProtectString(account.GetPropertyString("access_token", "")));
        }
    }
}
