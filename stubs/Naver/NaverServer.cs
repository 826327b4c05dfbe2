// Stand-in for the Naver MYBOX service, for part 015. One listener serves five hosts under path
// prefixes (map them with the ServiceRedirects setting, see Redirects):
//   https://nid.naver.com/       -> /nid/     nidlogin.login: id and pw in a form; a good pair gets the
//                                             session cookies NID_AUT and NID_SES (issued here).
//   https://mybox.naver.com/     -> /mybox/   the web API: APItemInfo/APFileList/APCreateFolder/
//                                             APMoveFolder (PUT moves, POST copies)/APDeleteFolder/
//                                             APDefaultShareLink/APGetDiskSpace .nhn (resultcode "sucess"; the
//                                             space: QuotaBytes in total, used = the bytes of Root's files), and
//                                             api/v1/storage/node/rename|copy|delete|properties|share/open
//                                             and api/v1/storage/thumbnail (status "success").
//   https://apis.naver.com/      -> /apis/    mybox/mybox/uploadToPath_1_0x: registers an upload.
//   https://u8001.naver.com/     -> /upload/  the registered upload's bytes (the body is the file).
//   https://api.cloud.naver.com/ -> /files/   v1/storages/{storage}/{path}: download, with Range.
// Every route but the login wants a live NID_SES cookie: the API answers 401 without one, the
// download 404. Folder paths end with "/", file paths don't; the files live in Root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class NaverServer : StubServer
    {
        public const string User = "naver-user";
        public const string Password = "naver-pass";
        public const long QuotaBytes = 30L * 1024 * 1024 * 1024;

        private readonly object sync = new object();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly Dictionary<string, long> uploads = new Dictionary<string, long>();     // registered path -> size
        private readonly Dictionary<string, string> links = new Dictionary<string, string>();   // path -> share key
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public NaverServer(string root) : base(root)
        {
        }

        /// <summary>The ServiceRedirects value that sends the part's hosts here.</summary>
        public string Redirects
        {
            get
            {
                return "https://nid.naver.com/=" + BaseUrl + "nid/;https://mybox.naver.com/=" + BaseUrl + "mybox/;https://apis.naver.com/="
                    + BaseUrl + "apis/;https://u8001.naver.com/=" + BaseUrl + "upload/;https://api.cloud.naver.com/=" + BaseUrl + "files/";
            }
        }

        /// <summary>Ends every session, as the service does after a while.</summary>
        public void ExpireSessions()
        {
            lock (sync) sessions.Clear();
        }

        /// <summary>The share key of a path, or null.</summary>
        public string LinkOf(string path)
        {
            lock (sync) return links.ContainsKey(path) ? links[path] : null;
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            var query = context.Request.QueryString;
            if (path == "/nid/nidlogin.login")
            {
                Login(context);
                return;
            }
            Cookie cookie = context.Request.Cookies["NID_SES"];
            bool live;
            lock (sync) live = cookie != null && sessions.Contains(cookie.Value);
            if (path.StartsWith("/files/v1/storages/"))
            {
                string rest = HttpUtility.UrlDecode(path.Substring("/files/v1/storages/".Length));
                string file = Disk("/" + rest.Substring(rest.IndexOf('/') + 1));
                if (!live || query["userid"] != User || !File.Exists(file)) { WriteText(context, 404, "Not Found"); return; }
                WriteFile(context, file);
                return;
            }
            if (!live)
            {
                WriteText(context, 401, "Unauthorized");
                return;
            }
            if (path == "/apis/mybox/mybox/uploadToPath_1_0x")
            {
                // dstPath=/{size}/{path without its leading "/"}
                string dst = query["dstPath"].Substring(1);
                long size = long.Parse(dst.Substring(0, dst.IndexOf('/')));
                string target = "/" + HttpUtility.UrlDecode(dst.Substring(dst.IndexOf('/') + 1));
                if (!Directory.Exists(Path.GetDirectoryName(Disk(target)))) { Json(context, new { state = "parentNotFound" }); return; }
                lock (sync) uploads[target] = size;
                Json(context, new { state = File.Exists(Disk(target)) ? "overwritten" : "success" });
                return;
            }
            if (path.StartsWith("/upload/"))
            {
                string target = "/" + HttpUtility.UrlDecode(path.Substring("/upload/".Length));
                byte[] data = ReadBytes(context);
                long size;
                lock (sync) { if (!uploads.TryGetValue(target, out size)) size = -1; uploads.Remove(target); }
                if (size != data.Length) { WriteJson(context, 400, json.Serialize(new { state = "notRegistered" })); return; }
                File.WriteAllBytes(Disk(target), data);
                if (context.Request.Headers["X-Naver-Mybox-UploadMTime"] != null)
                    File.SetLastWriteTime(Disk(target), DateTime.ParseExact(context.Request.Headers["X-Naver-Mybox-UploadMTime"], "yyyyMMddHHmmss", null));
                Json(context, new { state = "success" });
                return;
            }
            if (path.StartsWith("/mybox/api/v1/storage/"))
            {
                Api(context, path.Substring("/mybox/api/v1/storage/".Length));
                return;
            }
            if (path.StartsWith("/mybox/") && path.EndsWith(".nhn"))
            {
                Nhn(context, path.Substring("/mybox/".Length));
                return;
            }
            WriteText(context, 404, "Not Found");
        }

        private void Login(HttpListenerContext context)
        {
            var form = Form(context);
            if (form["id"] != User || form["pw"] != Password)
            {
                WriteText(context, 200, "<html><body>The ID or password you entered is incorrect.</body></html>", "text/html");
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            lock (sync) sessions.Add(token);
            context.Response.Headers.Add("Set-Cookie", "NID_AUT=" + Guid.NewGuid().ToString("N") + "; Path=/");
            context.Response.Headers.Add("Set-Cookie", "NID_SES=" + token + "; Path=/");
            WriteText(context, 200, "<html><body>ok</body></html>", "text/html");
        }

        // The folder routes (.nhn): paths in the query, answers {"resultcode":"sucess", "fileList": ...}.
        private void Nhn(HttpListenerContext context, string route)
        {
            var query = context.Request.QueryString;
            string folder = query["folderPath"];
            string method = context.Request.HttpMethod;
            if (route == "APGetDiskSpace.nhn" && method == "GET")
            {
                long used = Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                Json(context, new Dictionary<string, object> { { "resultcode", "sucess" }, { "fileList", new Dictionary<string, object> { { "totalSpace", QuotaBytes }, { "usedSpace", used } } } });
                return;
            }
            if (folder == null || !folder.EndsWith("/") && route != "APCreateFolder.nhn") { Result(context, "INVALID_PATH"); return; }
            if (route == "APCreateFolder.nhn" && method == "POST")
            {
                string dir = Disk(folder);
                if (!Directory.Exists(Path.GetDirectoryName(dir.TrimEnd('/')))) { Result(context, "NOT_FOUND"); return; }
                if (Directory.Exists(dir) || File.Exists(dir)) { Result(context, "ALREADY_EXIST"); return; }
                Directory.CreateDirectory(dir);
                Result(context, "sucess");
                return;
            }
            if (!Directory.Exists(Disk(folder))) { Result(context, "NOT_FOUND"); return; }
            if (route == "APItemInfo.nhn" && method == "GET")
            {
                Json(context, new Dictionary<string, object> { { "resultcode", "sucess" }, { "fileList", FolderItem(folder) } });
            }
            else if (route == "APFileList.nhn" && method == "GET")
            {
                int offset = int.Parse(query["_offset"]), count = int.Parse(query["_count"]);
                var dir = new DirectoryInfo(Disk(folder));
                var items = dir.GetFileSystemInfos().OrderBy(i => i.Name, StringComparer.Ordinal).Skip(offset).Take(count)
                    .Select(i => i is DirectoryInfo ? FolderItem(folder + i.Name + "/") : FileItem(folder + i.Name)).ToList();
                Json(context, new Dictionary<string, object> { { "resultcode", "sucess" }, { "fileList", items } });
            }
            else if (route == "APMoveFolder.nhn" && (method == "PUT" || method == "POST"))
            {
                string target = query["newFolderPath"];
                if (folder == "/" || target == null || !target.EndsWith("/")) { Result(context, "INVALID_PATH"); return; }
                if (Directory.Exists(Disk(target)) || File.Exists(Disk(target).TrimEnd('/'))) { Result(context, "ALREADY_EXIST"); return; }
                if (!Directory.Exists(Path.GetDirectoryName(Disk(target).TrimEnd('/'))) || target.StartsWith(folder)) { Result(context, "NOT_FOUND"); return; }
                if (method == "PUT") Directory.Move(Disk(folder).TrimEnd('/'), Disk(target).TrimEnd('/'));
                else CopyDirectory(Disk(folder), Disk(target).TrimEnd('/'));
                Result(context, "sucess");
            }
            else if (route == "APDeleteFolder.nhn" && method == "POST")
            {
                if (folder == "/") { Result(context, "INVALID_PATH"); return; }
                Directory.Delete(Disk(folder), true);
                Result(context, "sucess");
            }
            else if (route == "APDefaultShareLink.nhn" && method == "POST")
            {
                if (string.IsNullOrEmpty(query["password"])) { Result(context, "PASSWORD_REQUIRED"); return; }
                lock (sync)
                {
                    if (links.ContainsKey(folder)) { Result(context, "ALREADY IS DEFAULT VIEWER"); return; }
                    links[folder] = Guid.NewGuid().ToString("N");
                }
                Json(context, new Dictionary<string, object> { { "resultcode", "sucess" }, { "fileList", new Dictionary<string, object> { { "folderPath", LinkOf(folder) } } } });
            }
            else WriteText(context, 405, "Method Not Allowed");
        }

        // The node routes (api/v1/storage/...): a form with path (and destpath), answers {"status": ...}.
        private void Api(HttpListenerContext context, string route)
        {
            if (route == "thumbnail")
            {
                string idPath = context.Request.QueryString["idPath"];
                if (idPath == null || !File.Exists(Disk(idPath))) { WriteText(context, 404, "Not Found"); return; }
                WriteBytes(context, 200, File.ReadAllBytes(Disk(idPath)), "image/jpeg");
                return;
            }
            var form = Form(context);
            string path = form["path"], dest = form["destpath"];
            if (route == "node/share/open")
            {
                const string prefix = "/storage/SHARE_STORAGE_ID_PLACEHOLDER";
                path = path != null && path.StartsWith(prefix) ? path.Substring(prefix.Length) : null;
            }
            if (path == null || !File.Exists(Disk(path))) { Status(context, "notfound"); return; }
            if (route == "node/rename" || route == "node/copy")
            {
                if (dest == null || File.Exists(Disk(dest)) || Directory.Exists(Disk(dest))) { Status(context, "duplicated"); return; }
                if (!Directory.Exists(Path.GetDirectoryName(Disk(dest)))) { Status(context, "notfound"); return; }
                if (route == "node/rename") File.Move(Disk(path), Disk(dest));
                else File.Copy(Disk(path), Disk(dest));
                Status(context, "success");
            }
            else if (route == "node/delete")
            {
                File.Delete(Disk(path));
                Status(context, "success");
            }
            else if (route == "node/properties")
            {
                var details = FileItem(path);
                string key = LinkOf(path);
                if (key != null) details["link"] = LinkUrl(key);
                Json(context, new Dictionary<string, object> { { "status", "success" }, { "query", details } });
            }
            else if (route == "node/share/open")
            {
                lock (sync)
                {
                    if (links.ContainsKey(path)) { Status(context, "duplicated"); return; }
                    links[path] = Guid.NewGuid().ToString("N");
                }
                Json(context, new Dictionary<string, object> { { "status", "success" }, { "query", new Dictionary<string, object> { { "url", LinkUrl(LinkOf(path)) } } } });
            }
            else WriteText(context, 404, "Not Found");
        }

        public string LinkUrl(string key)
        {
            return BaseUrl + "mybox/share/" + key;
        }

        private Dictionary<string, object> FolderItem(string folder)
        {
            var info = new DirectoryInfo(Disk(folder));
            var item = new Dictionary<string, object>
            {
                { "itemType", "FOLDER" }, { "folderPath", folder },
                { "createDate", info.CreationTimeUtc.ToString("o") }, { "updateDate", info.LastWriteTimeUtc.ToString("o") }
            };
            string key = LinkOf(folder);
            if (key != null) item["folderId"] = key;
            return item;
        }

        private Dictionary<string, object> FileItem(string file)
        {
            var info = new FileInfo(Disk(file));
            string ext = info.Extension.ToLowerInvariant();
            return new Dictionary<string, object>
            {
                { "itemType", "FILE" }, { "Id", file }, { "IDPath", file }, { "Size", info.Length }, { "RevNo", 1 },
                { "type", ext == ".jpg" || ext == ".png" || ext == ".gif" ? "image" : "file" },
                { "LastModifiedTime", info.LastWriteTimeUtc.ToString("o") }, { "CreatedTime", info.CreationTimeUtc.ToString("o") }
            };
        }

        private string Disk(string path)
        {
            string full = Path.GetFullPath(Path.Combine(Root, path.TrimStart('/')));
            if (!full.StartsWith(Root)) throw new InvalidOperationException("outside the root: " + path);
            return full;
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from)) CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private void Result(HttpListenerContext context, string code) { Json(context, new { resultcode = code }); }

        private void Status(HttpListenerContext context, string status) { Json(context, new { status = status }); }

        private void Json(HttpListenerContext context, object value) { WriteJson(context, 200, json.Serialize(value)); }

        public static void Main(string[] args)
        {
            StubServer.Run(root => new NaverServer(root), args);
        }
    }
}
