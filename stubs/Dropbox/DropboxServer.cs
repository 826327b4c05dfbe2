// Stand-in: a local replacement for the Dropbox API v1 (api.dropbox.com/1/, api-content.dropbox.com/1/)
// and its implicit-grant authorize page (www.dropbox.com/1/oauth2/authorize), for part 011. The
// service can't be reached from here (and v1 is retired). It does the real work on its Root folder:
// metadata and listings, fileops (create_folder, move, copy, delete), search, share links served by
// the stand-in itself, quota from the folder's size, files_put, chunked_upload sessions (a 400 answer
// carries the session state when the offset doesn't match) and ranged downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class DropboxServer : StubServer
    {
        public const long QuotaBytes = 2L * 1024 * 1024 * 1024;

        private readonly object sync = new object();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly Dictionary<string, string> shares = new Dictionary<string, string>(); // share id -> path
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>(); // upload_id -> temp file
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public DropboxServer(string root) : base(root)
        {
        }

        public static void Main(string[] args)
        {
            Run(root => new DropboxServer(root), args);
        }

        /// <summary>Issues an access token, as the authorize page does.</summary>
        public string IssueToken()
        {
            lock (sync)
            {
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return token;
            }
        }

        public void RevokeToken(string token)
        {
            lock (sync) tokens.Remove(token);
        }

        protected override void Handle(HttpListenerContext context)
        {
            // Read from the request line as sent: Mono's Request.Url unescapes first, so a '#' or '?' in a name cut it.
            string[] raw = context.Request.RawUrl.Split(new[] { '?' }, 2);
            string path = Uri.UnescapeDataString(raw[0]);
            var q = HttpUtility.ParseQueryString(raw.Length > 1 ? raw[1] : "");
            if (path == "/1/oauth2/authorize") { Authorize(context); return; }
            if (path.StartsWith("/s/")) { SharedFile(context, path.Substring(3)); return; }

            string auth = context.Request.Headers["Authorization"];
            lock (sync)
            {
                if (auth == null || !auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7)))
                {
                    Error(context, 401, "The given OAuth 2 access token doesn't exist or has expired.");
                    return;
                }
            }
            if (path == "/1/account/info") { AccountInfo(context); return; }
            if (path.StartsWith("/1/metadata/auto")) { Metadata(context, path.Substring("/1/metadata/auto".Length)); return; }
            if (path.StartsWith("/1/search")) { Search(context, q["query"] ?? ""); return; }
            if (path == "/1/fileops/create_folder") { CreateFolder(context, q["path"]); return; }
            if (path == "/1/fileops/move" || path == "/1/fileops/copy") { MoveOrCopy(context, q["from_path"], q["to_path"], path.EndsWith("copy")); return; }
            if (path == "/1/fileops/delete") { Delete(context, q["path"]); return; }
            if (path.StartsWith("/1/shares/auto")) { Share(context, path.Substring("/1/shares/auto".Length)); return; }
            if (path.StartsWith("/1/files_put/auto")) { FilesPut(context, path.Substring("/1/files_put/auto".Length), q["overwrite"] != "false"); return; }
            if (path == "/1/chunked_upload") { ChunkedUpload(context, q["upload_id"], q["offset"]); return; }
            if (path.StartsWith("/1/commit_chunked_upload/auto")) { Commit(context, path.Substring("/1/commit_chunked_upload/auto".Length)); return; }
            if (path.StartsWith("/1/files/auto")) { Download(context, path.Substring("/1/files/auto".Length)); return; }
            Error(context, 404, "Not found");
        }

        private void Error(HttpListenerContext context, int status, string message)
        {
            WriteJson(context, status, json.Serialize(new { error = message }));
        }

        // Implicit grant: back to redirect_uri with the token and the state in the fragment.
        private void Authorize(HttpListenerContext context)
        {
            var q = context.Request.QueryString;
            if (q["response_type"] != "token" || string.IsNullOrEmpty(q["redirect_uri"])) { WriteText(context, 400, "invalid_request"); return; }
            context.Response.Redirect(q["redirect_uri"] + "#access_token=" + IssueToken() + "&token_type=bearer&state=" + HttpUtility.UrlEncode(q["state"] ?? "") + "&uid=1");
        }

        /// <summary>"/a//b/" and "a/b" both become "/a/b"; the root is "/".</summary>
        private static string Normalize(string path)
        {
            return "/" + string.Join("/", (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private string Full(string path)
        {
            string p = Normalize(path);
            return p == "/" ? Root : Path.Combine(Root, p.Substring(1).Replace('/', Path.DirectorySeparatorChar));
        }

        private Dictionary<string, object> Meta(string path, bool list = false)
        {
            string p = Normalize(path);
            string full = Full(p);
            bool dir = Directory.Exists(full);
            var meta = new Dictionary<string, object>
            {
                { "id", p }, { "path", p }, { "is_dir", dir },
                { "modified", (dir ? Directory.GetLastWriteTimeUtc(full) : File.GetLastWriteTimeUtc(full)).ToString("o") },
                { "size", dir ? 0 : new FileInfo(full).Length },
                { "url", BaseUrl + "home" + (p == "/" ? "" : p) },
                { "root", "dropbox" }
            };
            if (dir && list)
                meta["contents"] = Directory.GetFileSystemEntries(full).OrderBy(e => e).Select(e => Meta(p.TrimEnd('/') + "/" + Path.GetFileName(e))).ToList();
            return meta;
        }

        private bool Exists(string path)
        {
            return Directory.Exists(Full(path)) || File.Exists(Full(path));
        }

        private void AccountInfo(HttpListenerContext context)
        {
            long used = Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            WriteJson(context, 200, json.Serialize(new Dictionary<string, object>
            {
                { "display_name", "Stand-in User" }, { "uid", 1 },
                { "quota_info", new Dictionary<string, object> { { "quota", QuotaBytes }, { "normal", used }, { "shared", 0 } } }
            }));
        }

        private void Metadata(HttpListenerContext context, string path)
        {
            if (!Exists(path)) { Error(context, 404, "Path '" + Normalize(path) + "' not found"); return; }
            WriteJson(context, 200, json.Serialize(Meta(path, context.Request.QueryString["list"] == "true")));
        }

        private void Search(HttpListenerContext context, string query)
        {
            var found = Directory.GetFileSystemEntries(Root, "*", SearchOption.AllDirectories)
                .Where(e => Path.GetFileName(e).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(e => Meta(e.Substring(Root.Length).Replace(Path.DirectorySeparatorChar, '/'))).ToList();
            WriteJson(context, 200, json.Serialize(found));
        }

        private void CreateFolder(HttpListenerContext context, string path)
        {
            if (Exists(path)) { Error(context, 403, "A file or folder already exists at path '" + Normalize(path) + "'."); return; }
            Directory.CreateDirectory(Full(path));
            WriteJson(context, 200, json.Serialize(Meta(path)));
        }

        private void MoveOrCopy(HttpListenerContext context, string from, string to, bool copy)
        {
            if (!Exists(from)) { Error(context, 404, "Path '" + Normalize(from) + "' not found"); return; }
            if (Exists(to)) { Error(context, 403, "A file or folder already exists at path '" + Normalize(to) + "'."); return; }
            string src = Full(from), dst = Full(to);
            if (File.Exists(src)) { if (copy) File.Copy(src, dst); else File.Move(src, dst); }
            else if (copy) CopyDirectory(src, dst);
            else Directory.Move(src, dst);
            WriteJson(context, 200, json.Serialize(Meta(to)));
        }

        private static void CopyDirectory(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(dst, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(src)) CopyDirectory(d, Path.Combine(dst, Path.GetFileName(d)));
        }

        private void Delete(HttpListenerContext context, string path)
        {
            if (!Exists(path) || Normalize(path) == "/") { Error(context, 404, "Path '" + Normalize(path) + "' not found"); return; }
            var meta = Meta(path);
            if (Directory.Exists(Full(path))) Directory.Delete(Full(path), true); else File.Delete(Full(path));
            meta["is_deleted"] = true;
            WriteJson(context, 200, json.Serialize(meta));
        }

        private void Share(HttpListenerContext context, string path)
        {
            if (!Exists(path)) { Error(context, 404, "Path '" + Normalize(path) + "' not found"); return; }
            string id;
            lock (sync)
            {
                id = shares.FirstOrDefault(s => s.Value == Normalize(path)).Key;
                if (id == null) shares[id = Guid.NewGuid().ToString("N").Substring(0, 12)] = Normalize(path);
            }
            WriteJson(context, 200, json.Serialize(new Dictionary<string, object> { { "url", BaseUrl + "s/" + id }, { "expires", "Tue, 01 Jan 2030 00:00:00 +0000" } }));
        }

        private void SharedFile(HttpListenerContext context, string id)
        {
            string path;
            lock (sync) shares.TryGetValue(id, out path);
            if (path == null || !Exists(path)) { Error(context, 404, "Not found"); return; }
            if (Directory.Exists(Full(path))) WriteJson(context, 200, json.Serialize(Meta(path, true)));
            else WriteFile(context, Full(path));
        }

        private void FilesPut(HttpListenerContext context, string path, bool overwrite)
        {
            byte[] data = ReadBytes(context);
            if (!Directory.Exists(Full(Path.GetDirectoryName(Normalize(path)).Replace('\\', '/')))) { Error(context, 404, "Parent folder not found"); return; }
            if (File.Exists(Full(path)) && !overwrite) { Error(context, 409, "A file already exists at path '" + Normalize(path) + "'."); return; }
            File.WriteAllBytes(Full(path), data);
            WriteJson(context, 200, json.Serialize(Meta(path)));
        }

        private string SessionState(string id)
        {
            return json.Serialize(new Dictionary<string, object> { { "upload_id", id }, { "offset", new FileInfo(sessions[id]).Length }, { "expires", DateTime.UtcNow.AddDays(1).ToString("o") } });
        }

        private void ChunkedUpload(HttpListenerContext context, string id, string offset)
        {
            byte[] data = ReadBytes(context);
            lock (sync)
            {
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    sessions[id] = Path.GetTempFileName();
                }
                else if (!sessions.ContainsKey(id)) { Error(context, 404, "The requested upload_id was not found."); return; }
                else if (long.Parse(offset ?? "0") != new FileInfo(sessions[id]).Length) { WriteJson(context, 400, SessionState(id)); return; }
                using (var f = new FileStream(sessions[id], FileMode.Append)) f.Write(data, 0, data.Length);
                WriteJson(context, 200, SessionState(id));
            }
        }

        private void Commit(HttpListenerContext context, string path)
        {
            string id = Form(context)["upload_id"];
            string temp;
            lock (sync)
            {
                if (id == null || !sessions.TryGetValue(id, out temp)) { Error(context, 400, "Invalid upload_id"); return; }
                sessions.Remove(id);
            }
            if (File.Exists(Full(path))) File.Delete(Full(path));
            File.Move(temp, Full(path));
            WriteJson(context, 200, json.Serialize(Meta(path)));
        }

        private void Download(HttpListenerContext context, string path)
        {
            if (!File.Exists(Full(path))) { Error(context, 404, "File not found"); return; }
            WriteFile(context, Full(path));
        }
    }
}
