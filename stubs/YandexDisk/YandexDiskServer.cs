// Stand-in for Yandex Disk's REST API (cloud-api.yandex.net/v1/disk) and its OAuth service
// (oauth.yandex.ru), for part 014. Not the real service: it does the real work on its Root folder
// (the disk; deleted items go to Root/.trash), issues authorization codes, access and refresh tokens,
// and refuses requests without a valid "Authorization: OAuth <token>". Links it hands out (upload,
// download, operation status, public links, image previews) point at itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class YandexDiskServer : StubServer
    {
        public const long DiskTotal = 10L * 1024 * 1024 * 1024;
        public const string ClientId = "YOUR_CLIENT_ID", ClientSecret = "YOUR_CLIENT_SECRET";
        public const string Login = "stub.user";

        public TimeSpan TokenLifetime = TimeSpan.FromDays(365);

        private readonly object sync = new object();
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly HashSet<string> codes = new HashSet<string>();
        private readonly Dictionary<string, string> uploads = new Dictionary<string, string>();
        private readonly Dictionary<string, string> published = new Dictionary<string, string>();
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public YandexDiskServer(string root) : base(root)
        {
            Directory.CreateDirectory(TrashPath);
        }

        public static void Main(string[] args)
        {
            Run(root => new YandexDiskServer(root), args);
        }

        public string TrashPath { get { return Path.Combine(Root, ".trash"); } }

        /// <summary>"disk:/a/b" or "/a/b" to the file on disk; null when it leaves the disk.</summary>
        private string Full(string path)
        {
            if (path == null) return null;
            if (path.StartsWith("disk:")) path = path.Substring(5);
            string full = Path.GetFullPath(Path.Combine(Root, path.TrimStart('/')));
            return full.StartsWith(Root) && !full.StartsWith(TrashPath) ? full : null;
        }

        private string DiskPath(string full) { return "disk:/" + full.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/'); }

        // ---------------------------------------------------------------- OAuth

        private void Token(HttpListenerContext c)
        {
            var f = Form(c);
            bool ok = f["client_id"] == ClientId && f["client_secret"] == ClientSecret;
            lock (sync)
            {
                if (ok && f["grant_type"] == "authorization_code") ok = codes.Remove(f["code"] ?? "");
                else if (ok && f["grant_type"] == "refresh_token") ok = refreshTokens.Remove(f["refresh_token"] ?? "");
                else ok = false;
            }
            if (!ok) { Write(c, 400, new Dictionary<string, object> { { "error", "invalid_grant" }, { "error_description", "Code has expired" } }); return; }
            string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
            lock (sync) { accessTokens[access] = DateTime.UtcNow + TokenLifetime; refreshTokens.Add(refresh); }
            Write(c, 200, new Dictionary<string, object> { { "token_type", "bearer" }, { "access_token", access }, { "refresh_token", refresh }, { "expires_in", (long)TokenLifetime.TotalSeconds } });
        }

        private void Authorize(HttpListenerContext c)
        {
            string code = Guid.NewGuid().ToString("N").Substring(0, 16);
            lock (sync) codes.Add(code);
            c.Response.Redirect(c.Request.QueryString["redirect_uri"] + "?state=" + HttpUtility.UrlEncode(c.Request.QueryString["state"] ?? "") + "&code=" + code);
            c.Response.StatusCode = 302;
        }

        private bool Authorized(HttpListenerContext c)
        {
            string h = c.Request.Headers["Authorization"] ?? "";
            DateTime expiry;
            lock (sync) return h.StartsWith("OAuth ") && accessTokens.TryGetValue(h.Substring(6), out expiry) && expiry > DateTime.UtcNow;
        }

        // ---------------------------------------------------------------- helpers

        private void Write(HttpListenerContext c, int status, object o) { WriteJson(c, status, Json.Serialize(o)); }

        private void Error(HttpListenerContext c, int status, string error, string description)
        {
            Write(c, status, new Dictionary<string, object> { { "error", error }, { "description", description }, { "message", description } });
        }

        private static string Time(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss+00:00"); }

        private static string Hash(HashAlgorithm h, string file)
        {
            using (h) using (var s = File.OpenRead(file)) return BitConverter.ToString(h.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
        }

        private Dictionary<string, object> Resource(string full, string path)
        {
            bool dir = Directory.Exists(full);
            var d = new Dictionary<string, object>
            {
                { "name", path == "disk:/" ? "disk" : Path.GetFileName(full) }, { "path", path }, { "type", dir ? "dir" : "file" },
                { "created", Time(dir ? Directory.GetCreationTimeUtc(full) : File.GetCreationTimeUtc(full)) },
                { "modified", Time(dir ? Directory.GetLastWriteTimeUtc(full) : File.GetLastWriteTimeUtc(full)) },
                { "resource_id", "1:" + path.GetHashCode().ToString("x") }
            };
            string key;
            lock (sync) key = published.Where(p => p.Value == full).Select(p => p.Key).FirstOrDefault();
            if (key != null) { d["public_key"] = key; d["public_url"] = BaseUrl + "d/" + key; }
            if (!dir)
            {
                d["size"] = new FileInfo(full).Length;
                d["md5"] = Hash(MD5.Create(), full);
                d["sha256"] = Hash(SHA256.Create(), full);
                d["mime_type"] = "application/octet-stream";
                if (new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(Path.GetExtension(full).ToLowerInvariant()))
                    d["preview"] = BaseUrl + "preview?size=M&path=" + HttpUtility.UrlEncode(path);
            }
            return d;
        }

        private Dictionary<string, object> Link(string href, string method = "GET")
        {
            return new Dictionary<string, object> { { "href", href }, { "method", method }, { "templated", false } };
        }

        /// <summary>A finished operation: its status link.</summary>
        private void Operation(HttpListenerContext c)
        {
            Write(c, 202, Link(BaseUrl + "v1/disk/operations/" + Guid.NewGuid().ToString("N")));
        }

        // ---------------------------------------------------------------- routing

        protected override void Handle(HttpListenerContext c)
        {
            string p = c.Request.Url.AbsolutePath, m = c.Request.HttpMethod;
            var q = c.Request.QueryString;
            if (p == "/token" && m == "POST") { Token(c); return; }
            if (p == "/authorize") { Authorize(c); return; }
            if (p.StartsWith("/upload/") && m == "PUT") { Upload(c, p.Substring(8)); return; }
            if (p.StartsWith("/download/")) { string f; lock (sync) uploads.TryGetValue("d" + p.Substring(10), out f); if (f == null || !File.Exists(f)) Error(c, 404, "DiskNotFoundError", "Resource not found."); else WriteFile(c, f); return; }
            if (p.StartsWith("/d/")) { string f; lock (sync) published.TryGetValue(p.Substring(3), out f); if (f == null || !File.Exists(f)) Error(c, 404, "DiskNotFoundError", "Resource not found."); else WriteFile(c, f); return; }
            if (p == "/preview" && m == "GET") { Preview(c, Full(q["path"])); return; }
            if (!p.StartsWith("/v1/disk")) { Error(c, 404, "NotFound", "Unknown route"); return; }
            if (!Authorized(c)) { Error(c, 401, "UnauthorizedError", "Unauthorized"); return; }
            string r = p.Substring(8).Trim('/');
            if (r == "" && m == "GET")
            {
                long used = Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                long trash = Directory.GetFiles(TrashPath, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                Write(c, 200, new Dictionary<string, object> { { "total_space", DiskTotal }, { "used_space", used }, { "trash_size", trash }, { "user", new Dictionary<string, object> { { "login", Login }, { "display_name", "Stub User" }, { "uid", "1" } } } });
                return;
            }
            if (r.StartsWith("operations/")) { Write(c, 200, new Dictionary<string, object> { { "status", "success" } }); return; }
            if (r.StartsWith("trash/")) { Trash(c, r, m, q); return; }
            if (q["path"] == null) { Error(c, 400, "FieldValidationError", "Error validating field \"path\": This field is required."); return; }
            string full = Full(q["path"]);
            if (full == null) { Error(c, 400, "FieldValidationError", "Bad path"); return; }
            bool exists = File.Exists(full) || Directory.Exists(full);
            if (r == "resources" && m == "GET")
            {
                if (!exists) { Error(c, 404, "DiskNotFoundError", "Resource not found."); return; }
                var res = Resource(full, DiskPath(full));
                if (Directory.Exists(full))
                {
                    int offset = int.Parse(q["offset"] ?? "0"), limit = int.Parse(q["limit"] ?? "20");
                    var all = Directory.GetFileSystemEntries(full).Where(e => !e.StartsWith(TrashPath)).OrderBy(e => e, StringComparer.Ordinal).ToList();
                    res["_embedded"] = new Dictionary<string, object> { { "path", res["path"] }, { "offset", offset }, { "limit", limit }, { "total", all.Count }, { "items", all.Skip(offset).Take(limit).Select(e => Resource(e, DiskPath(e))).ToArray() } };
                }
                Write(c, 200, res);
                return;
            }
            if (r == "resources" && m == "PUT")
            {
                if (exists) { Error(c, 409, "DiskPathPointsToExistentDirectoryError", "The specified path points to an existing folder."); return; }
                if (!Directory.Exists(Path.GetDirectoryName(full))) { Error(c, 409, "DiskPathDoesntExistsError", "The specified path does not exist."); return; }
                Directory.CreateDirectory(full);
                Write(c, 201, Link(BaseUrl + "v1/disk/resources?path=" + HttpUtility.UrlEncode(DiskPath(full))));
                return;
            }
            if (r == "resources" && m == "DELETE")
            {
                if (!exists) { Error(c, 404, "DiskNotFoundError", "Resource not found."); return; }
                string name = Path.GetFileName(full) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                string target = Path.Combine(TrashPath, name);
                if (q["permanently"] == "true") Remove(full); else { Move(full, target); File.WriteAllText(target + ".origin", DiskPath(full)); }
                if (Directory.Exists(target)) Operation(c); else c.Response.StatusCode = 204;
                return;
            }
            if ((r == "resources/move" || r == "resources/copy") && m == "POST")
            {
                string from = Full(q["from"]);
                if (from == null || !(File.Exists(from) || Directory.Exists(from))) { Error(c, 404, "DiskNotFoundError", "Resource not found."); return; }
                if (exists && q["overwrite"] != "true") { Error(c, 409, "DiskResourceAlreadyExistsError", "Resource already exists."); return; }
                if (exists) Remove(full);
                if (r == "resources/move") Move(from, full); else CopyTree(from, full);
                if (Directory.Exists(full)) Operation(c); else Write(c, 201, Link(BaseUrl + "v1/disk/resources?path=" + HttpUtility.UrlEncode(DiskPath(full))));
                return;
            }
            if (r == "resources/publish" && m == "PUT")
            {
                if (!exists) { Error(c, 404, "DiskNotFoundError", "Resource not found."); return; }
                lock (sync) if (!published.ContainsValue(full)) published[Guid.NewGuid().ToString("N")] = full;
                Write(c, 200, Link(BaseUrl + "v1/disk/resources?path=" + HttpUtility.UrlEncode(DiskPath(full))));
                return;
            }
            if (r == "resources/upload" && m == "GET")
            {
                if (exists && q["overwrite"] != "true") { Error(c, 409, "DiskResourceAlreadyExistsError", "Resource already exists."); return; }
                if (!Directory.Exists(Path.GetDirectoryName(full))) { Error(c, 409, "DiskPathDoesntExistsError", "The specified path does not exist."); return; }
                string id = Guid.NewGuid().ToString("N");
                lock (sync) uploads["u" + id] = full;
                Write(c, 200, Link(BaseUrl + "upload/" + id, "PUT"));
                return;
            }
            if (r == "resources/download" && m == "GET")
            {
                if (!File.Exists(full)) { Error(c, 404, "DiskNotFoundError", "Resource not found."); return; }
                string id = Guid.NewGuid().ToString("N");
                lock (sync) uploads["d" + id] = full;
                Write(c, 200, Link(BaseUrl + "download/" + id));
                return;
            }
            Error(c, 405, "MethodNotAllowed", "Unsupported request " + m + " " + r);
        }

        /// <summary>The image scaled down to at most 150 pixels a side (size M), as JPEG; only with the token.</summary>
        private void Preview(HttpListenerContext c, string full)
        {
            if (!Authorized(c)) { Error(c, 401, "UnauthorizedError", "Unauthorized"); return; }
            if (full == null || !File.Exists(full)) { Error(c, 404, "DiskNotFoundError", "Resource not found."); return; }
            using (var image = System.Drawing.Image.FromFile(full))
            {
                double scale = Math.Min(1.0, 150.0 / Math.Max(image.Width, image.Height));
                using (var small = new System.Drawing.Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                using (var output = new MemoryStream())
                {
                    small.Save(output, System.Drawing.Imaging.ImageFormat.Jpeg);
                    WriteBytes(c, 200, output.ToArray(), "image/jpeg");
                }
            }
        }

        private void Upload(HttpListenerContext c, string id)
        {
            string full;
            lock (sync) { uploads.TryGetValue("u" + id, out full); uploads.Remove("u" + id); }
            if (full == null) { Error(c, 404, "NotFound", "Unknown upload"); return; }
            File.WriteAllBytes(full, ReadBytes(c));
            c.Response.StatusCode = 201;
        }

        private static void Move(string from, string to) { if (Directory.Exists(from)) Directory.Move(from, to); else File.Move(from, to); }

        private static void Remove(string full) { if (Directory.Exists(full)) Directory.Delete(full, true); else File.Delete(full); }

        private static void CopyTree(string from, string to)
        {
            if (File.Exists(from)) { File.Copy(from, to); return; }
            Directory.CreateDirectory(to);
            foreach (string e in Directory.GetFileSystemEntries(from)) CopyTree(e, Path.Combine(to, Path.GetFileName(e)));
        }

        // ---------------------------------------------------------------- trash

        private void Trash(HttpListenerContext c, string r, string m, System.Collections.Specialized.NameValueCollection q)
        {
            string path = q["path"];
            string full = path == null || path == "trash:/" || path == "/" ? TrashPath : Path.Combine(TrashPath, path.Replace("trash:/", "").TrimStart('/'));
            if (!full.StartsWith(TrashPath) || !(File.Exists(full) || Directory.Exists(full))) { Error(c, 404, "DiskNotFoundError", "Resource not found."); return; }
            if (r == "trash/resources" && m == "GET")
            {
                int offset = int.Parse(q["offset"] ?? "0"), limit = int.Parse(q["limit"] ?? "20");
                var all = Directory.GetFileSystemEntries(TrashPath).Where(e => !e.EndsWith(".origin")).OrderBy(e => e, StringComparer.Ordinal).ToList();
                var items = all.Skip(offset).Take(limit).Select(e =>
                {
                    var d = Resource(e, "trash:/" + Path.GetFileName(e));
                    d["name"] = Path.GetFileName(File.ReadAllText(e + ".origin"));
                    d["origin_path"] = File.ReadAllText(e + ".origin");
                    d["deleted"] = Time(File.GetLastWriteTimeUtc(e + ".origin"));
                    return d;
                }).ToArray();
                Write(c, 200, new Dictionary<string, object> { { "name", "trash" }, { "path", "trash:/" }, { "type", "dir" }, { "_embedded", new Dictionary<string, object> { { "path", "trash:/" }, { "offset", offset }, { "limit", limit }, { "total", all.Count }, { "items", items } } } });
                return;
            }
            if (r == "trash/resources" && m == "DELETE")
            {
                foreach (string e in full == TrashPath ? Directory.GetFileSystemEntries(TrashPath) : new[] { full, full + ".origin" }) if (File.Exists(e) || Directory.Exists(e)) Remove(e);
                if (full == TrashPath) Operation(c); else c.Response.StatusCode = 204;
                return;
            }
            if (r == "trash/resources/restore" && m == "PUT" && full != TrashPath)
            {
                string origin = File.ReadAllText(full + ".origin");
                string target = Full(q["name"] != null ? origin.Substring(0, origin.LastIndexOf('/') + 1) + q["name"] : origin);
                if (File.Exists(target) || Directory.Exists(target)) { Error(c, 409, "DiskResourceAlreadyExistsError", "Resource already exists."); return; }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                Move(full, target);
                File.Delete(full + ".origin");
                Write(c, 201, Link(BaseUrl + "v1/disk/resources?path=" + HttpUtility.UrlEncode(DiskPath(target))));
                return;
            }
            Error(c, 405, "MethodNotAllowed", "Unsupported request " + m + " " + r);
        }
    }
}
