// Stand-in: a local replacement for the Google Drive API (www.googleapis.com/drive/v*/ and
// /upload/drive/v*/), its token endpoint (www.googleapis.com/oauth2/v3/token) and its authorize page
// (accounts.google.com/o/oauth2/auth), for part 010. The service can't be reached from here. It does
// the real work on its Root folder: ids map to paths below Root, the trash is Root/.trash, uploads go
// through resumable sessions, downloads honour Range, the quota is taken from the folder's size.
// Folders are answered with kind "drive#file", files with kind "drive#fileContent" (the plug-in's
// folder class tells them apart by kind).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class GoogleDriveServer : StubServer
    {
        public const long QuotaBytes = 15L * 1024 * 1024 * 1024;
        public const string FolderMime = "application/vnd.google-apps.folder";

        private readonly object sync = new object();
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>(); // code -> code_challenge
        private readonly Dictionary<string, string> idToPath = new Dictionary<string, string>();
        private readonly Dictionary<string, string> pathToId = new Dictionary<string, string>();
        private readonly Dictionary<string, string> trashedFrom = new Dictionary<string, string>(); // id -> original parent path
        private readonly Dictionary<string, List<Dictionary<string, object>>> permissions = new Dictionary<string, List<Dictionary<string, object>>>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        private class Session { public string ParentId; public string Name; public long Length; public string Temp; }

        public GoogleDriveServer(string root) : base(root)
        {
            Directory.CreateDirectory(TrashDir);
            idToPath["root"] = "";
            pathToId[""] = "root";
        }

        public static void Main(string[] args)
        {
            Run(root => new GoogleDriveServer(root), args);
        }

        private string TrashDir { get { return Path.Combine(Root, ".trash"); } }

        /// <summary>Issues an access token (valid for an hour) and a refresh token, as the token endpoint does.</summary>
        public string IssueTokens(out string refreshToken)
        {
            lock (sync)
            {
                string access = NewId();
                accessTokens[access] = DateTime.UtcNow.AddHours(1);
                refreshToken = NewId();
                refreshTokens.Add(refreshToken);
                return access;
            }
        }

        public bool IsValidToken(string token)
        {
            lock (sync) return token != null && accessTokens.ContainsKey(token) && accessTokens[token] > DateTime.UtcNow;
        }

        public void RevokeRefreshToken(string refreshToken)
        {
            lock (sync) refreshTokens.Remove(refreshToken);
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string method = context.Request.HttpMethod.ToUpperInvariant();
            if (path.StartsWith("/o/oauth2/auth")) { Authorize(context); return; }
            if (path.StartsWith("/oauth2/") && path.EndsWith("/token")) { Token(context); return; }

            string token = context.Request.QueryString["access_token"];
            string auth = context.Request.Headers["Authorization"];
            if (token == null && auth != null && auth.StartsWith("Bearer ")) token = auth.Substring(7);
            if (!IsValidToken(token)) { Error(context, 401, "Invalid Credentials"); return; }

            string[] seg = path.Trim('/').Split('/').Select(HttpUtility.UrlDecode).ToArray();
            lock (sync)
            {
                if (seg.Length >= 3 && seg[0] == "upload" && seg[1] == "drive") { Upload(context, method); return; }
                if (seg.Length < 3 || seg[0] != "drive") { Error(context, 404, "Not Found"); return; }
                string res = seg[2];
                string id = seg.Length > 3 ? seg[3] : "";
                string sub = seg.Length > 4 ? seg[4] : "";
                if (res == "about") { About(context); return; }
                if (res == "folders" && method == "POST") { CreateFolder(context); return; }
                if (res != "files") { Error(context, 404, "Not Found"); return; }
                if (id == "" && method == "GET") { List(context); return; }
                if (id == "trash" && method == "DELETE") { EmptyTrash(context); return; }
                if (!idToPath.ContainsKey(id)) { Error(context, 404, "File not found: " + id); return; }
                if (sub == "" && method == "GET") { Get(context, id); return; }
                if (sub == "" && method == "PATCH") { Patch(context, id); return; }
                if (sub == "" && method == "DELETE") { Delete(id); WriteText(context, 204, ""); return; }
                if (sub == "trash" && method == "POST") { Trash(id); WriteJson(context, 200, Meta(id)); return; }
                if (sub == "untrash" && method == "POST") { Untrash(id); WriteJson(context, 200, Meta(id)); return; }
                if (sub == "permissions") { Permissions(context, method, id, seg.Length > 5 ? seg[5] : null); return; }
                Error(context, 404, "Not Found");
            }
        }

        private void Error(HttpListenerContext context, int status, string message)
        {
            WriteJson(context, status, json.Serialize(new { error = new { code = status, message = message } }));
        }

        // The authorize page sends the browser back to redirect_uri with a code bound to the PKCE challenge.
        private void Authorize(HttpListenerContext context)
        {
            var q = context.Request.QueryString;
            string redirect = q["redirect_uri"];
            if (string.IsNullOrEmpty(redirect) || q["code_challenge_method"] != "S256") { WriteText(context, 400, "invalid_request"); return; }
            string code = NewId();
            lock (sync) codes[code] = q["code_challenge"];
            context.Response.Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code);
        }

        private void Token(HttpListenerContext context)
        {
            var form = Form(context);
            string refresh = form["refresh_token"];
            lock (sync)
            {
                if (form["grant_type"] == "refresh_token")
                {
                    if (refresh == null || !refreshTokens.Contains(refresh)) { WriteJson(context, 400, "{\"error\":\"invalid_grant\"}"); return; }
                }
                else
                {
                    string code = form["code"], verifier = form["code_verifier"];
                    if (code == null || verifier == null || !codes.ContainsKey(code) || codes[code] != Challenge(verifier)) { WriteJson(context, 400, "{\"error\":\"invalid_grant\"}"); return; }
                    codes.Remove(code);
                    refresh = NewId();
                    refreshTokens.Add(refresh);
                }
                string access = NewId();
                accessTokens[access] = DateTime.UtcNow.AddHours(1);
                WriteJson(context, 200, json.Serialize(new Dictionary<string, object> { { "access_token", access }, { "expires_in", 3599 }, { "refresh_token", refresh }, { "token_type", "Bearer" } }));
            }
        }

        private static string Challenge(string verifier)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private string IdOf(string rel)
        {
            string id;
            if (!pathToId.TryGetValue(rel, out id))
            {
                id = NewId();
                pathToId[rel] = id;
                idToPath[id] = rel;
            }
            return id;
        }

        private void Rebind(string id, string newRel)
        {
            string oldRel = idToPath[id];
            foreach (var pair in idToPath.ToList())
            {
                if (pair.Value == oldRel || pair.Value.StartsWith(oldRel + "/"))
                {
                    pathToId.Remove(pair.Value);
                    string moved = newRel + pair.Value.Substring(oldRel.Length);
                    idToPath[pair.Key] = moved;
                    pathToId[moved] = pair.Key;
                }
            }
        }

        private string Full(string rel) { return rel == "" ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar)); }

        private static string ParentRel(string rel) { int i = rel.LastIndexOf('/'); return i < 0 ? "" : rel.Substring(0, i); }

        private static string Join(string parent, string name) { return parent == "" ? name : parent + "/" + name; }

        private Dictionary<string, object> Item(string id)
        {
            string rel = idToPath[id];
            string full = Full(rel);
            bool dir = Directory.Exists(full);
            bool trashed = rel.StartsWith(".trash/");
            var item = new Dictionary<string, object>
            {
                { "kind", dir ? "drive#file" : "drive#fileContent" },
                { "id", id },
                { "name", rel == "" ? "My Drive" : (trashed ? Path.GetFileName(full) : rel.Substring(rel.LastIndexOf('/') + 1)) },
                { "mimeType", dir ? FolderMime : "application/octet-stream" },
                { "createdTime", (dir ? Directory.GetCreationTimeUtc(full) : File.GetCreationTimeUtc(full)).ToString("o") },
                { "modifiedTime", (dir ? Directory.GetLastWriteTimeUtc(full) : File.GetLastWriteTimeUtc(full)).ToString("o") },
                { "trashed", trashed },
                { "webViewLink", BaseUrl + "view/" + id },
                { "shared", permissions.ContainsKey(id) && permissions[id].Count > 0 }
            };
            if (rel != "")
                item["parents"] = new[] { new Dictionary<string, object> { { "id", trashed ? IdOf(trashedFrom.ContainsKey(id) ? trashedFrom[id] : "") : IdOf(ParentRel(rel)) } } };
            if (!dir)
            {
                item["size"] = new FileInfo(full).Length.ToString();
                item["downloadUrl"] = BaseUrl + "drive/v2/files/" + id + "?alt=media";
                item["webContentLink"] = BaseUrl + "drive/v2/files/" + id + "?alt=media";
                using (var md5 = MD5.Create())
                using (var s = File.OpenRead(full))
                    item["md5Checksum"] = BitConverter.ToString(md5.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
            }
            return item;
        }

        private string Meta(string id) { return json.Serialize(Item(id)); }

        private void About(HttpListenerContext context)
        {
            long used = Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            WriteJson(context, 200, json.Serialize(new Dictionary<string, object>
            {
                { "name", "Stand-in User" }, { "rootFolderId", "root" },
                { "quotaBytesTotal", QuotaBytes.ToString() }, { "quotaBytesUsed", used.ToString() }
            }));
        }

        private void Get(HttpListenerContext context, string id)
        {
            string full = Full(idToPath[id]);
            if (context.Request.QueryString["alt"] == "media" && File.Exists(full)) { WriteFile(context, full); return; }
            WriteJson(context, 200, Meta(id));
        }

        // q is "'ID' in parents" (several joined by "or"), "trashed=true" or "sharedWithMe=true".
        private void List(HttpListenerContext context)
        {
            string q = context.Request.QueryString["q"] ?? "";
            var result = new List<Dictionary<string, object>>();
            if (q.Contains("trashed=true") || q.Contains("trashed = true"))
            {
                foreach (string entry in Directory.GetFileSystemEntries(TrashDir))
                    foreach (string inner in Directory.GetFileSystemEntries(entry))
                        result.Add(Item(IdOf(".trash/" + Path.GetFileName(entry) + "/" + Path.GetFileName(inner))));
            }
            else if (!q.Contains("sharedWithMe"))
            {
                foreach (string part in q.Split(new[] { " or ", "+or+" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int a = part.IndexOf('\''), b = part.IndexOf('\'', a + 1);
                    if (a < 0 || b < 0 || !idToPath.ContainsKey(part.Substring(a + 1, b - a - 1))) continue;
                    string rel = idToPath[part.Substring(a + 1, b - a - 1)];
                    foreach (string entry in Directory.GetFileSystemEntries(Full(rel)))
                        if (!(rel == "" && Path.GetFileName(entry) == ".trash"))
                            result.Add(Item(IdOf(Join(rel, Path.GetFileName(entry)))));
                }
            }
            WriteJson(context, 200, json.Serialize(new Dictionary<string, object> { { "kind", "drive#fileList" }, { "files", result }, { "items", result } }));
        }

        private void CreateFolder(HttpListenerContext context)
        {
            var body = json.Deserialize<Dictionary<string, object>>(ReadBody(context));
            string parentId = "root";
            if (body.ContainsKey("parents"))
                parentId = (string)((Dictionary<string, object>)((System.Collections.ArrayList)body["parents"])[0])["id"];
            if (!idToPath.ContainsKey(parentId)) { Error(context, 404, "File not found: " + parentId); return; }
            string rel = Join(idToPath[parentId], (string)body["name"]);
            Directory.CreateDirectory(Full(rel));
            WriteJson(context, 200, Meta(IdOf(rel)));
        }

        // {"name": new} renames, {"addParents": id} moves.
        private void Patch(HttpListenerContext context, string id)
        {
            var body = json.Deserialize<Dictionary<string, object>>(ReadBody(context));
            string rel = idToPath[id];
            string target = rel;
            if (body.ContainsKey("name")) target = Join(ParentRel(rel), (string)body["name"]);
            if (body.ContainsKey("addParents")) target = Join(idToPath[(string)body["addParents"]], rel.Substring(rel.LastIndexOf('/') + 1));
            if (target != rel)
            {
                if (Directory.Exists(Full(rel))) Directory.Move(Full(rel), Full(target)); else File.Move(Full(rel), Full(target));
                Rebind(id, target);
            }
            if (body.ContainsKey("modifiedTime") && File.Exists(Full(target)))
                File.SetLastWriteTimeUtc(Full(target), DateTime.Parse((string)body["modifiedTime"], null, System.Globalization.DateTimeStyles.RoundtripKind).ToUniversalTime());
            WriteJson(context, 200, Meta(id));
        }

        private void Trash(string id)
        {
            string rel = idToPath[id];
            string slot = ".trash/" + id;
            Directory.CreateDirectory(Full(slot));
            string target = slot + "/" + rel.Substring(rel.LastIndexOf('/') + 1);
            if (Directory.Exists(Full(rel))) Directory.Move(Full(rel), Full(target)); else File.Move(Full(rel), Full(target));
            trashedFrom[id] = ParentRel(rel);
            Rebind(id, target);
        }

        private void Untrash(string id)
        {
            string rel = idToPath[id];
            if (!rel.StartsWith(".trash/")) return;
            string target = Join(trashedFrom.ContainsKey(id) ? trashedFrom[id] : "", Path.GetFileName(Full(rel)));
            if (Directory.Exists(Full(rel))) Directory.Move(Full(rel), Full(target)); else File.Move(Full(rel), Full(target));
            Directory.Delete(Full(ParentRel(rel)));
            trashedFrom.Remove(id);
            Rebind(id, target);
        }

        private void Delete(string id)
        {
            string rel = idToPath[id];
            if (Directory.Exists(Full(rel))) Directory.Delete(Full(rel), true); else File.Delete(Full(rel));
            if (rel.StartsWith(".trash/")) Directory.Delete(Full(ParentRel(rel)), true);
            foreach (var pair in idToPath.Where(p => p.Value == rel || p.Value.StartsWith(rel + "/")).ToList())
            {
                idToPath.Remove(pair.Key);
                pathToId.Remove(pair.Value);
            }
        }

        private void EmptyTrash(HttpListenerContext context)
        {
            foreach (var pair in idToPath.Where(p => p.Value.StartsWith(".trash/")).ToList())
            {
                idToPath.Remove(pair.Key);
                pathToId.Remove(pair.Value);
            }
            Directory.Delete(TrashDir, true);
            Directory.CreateDirectory(TrashDir);
            WriteText(context, 204, "");
        }

        private void Permissions(HttpListenerContext context, string method, string id, string permissionId)
        {
            List<Dictionary<string, object>> list;
            if (!permissions.TryGetValue(id, out list)) permissions[id] = list = new List<Dictionary<string, object>>();
            if (method == "GET")
            {
                WriteJson(context, 200, json.Serialize(new Dictionary<string, object> { { "permissions", list }, { "files", list }, { "items", list } }));
                return;
            }
            if (method == "POST")
            {
                var body = json.Deserialize<Dictionary<string, object>>(ReadBody(context));
                body["id"] = NewId();
                list.Add(body);
                WriteJson(context, 200, json.Serialize(body));
                return;
            }
            var found = list.FirstOrDefault(p => (string)p["id"] == permissionId);
            if (found == null) { Error(context, 404, "Permission not found: " + permissionId); return; }
            if (method == "DELETE") { list.Remove(found); WriteText(context, 204, ""); return; }
            foreach (var pair in json.Deserialize<Dictionary<string, object>>(ReadBody(context))) found[pair.Key] = pair.Value;
            WriteJson(context, 200, json.Serialize(found));
        }

        // POST ...?uploadType=resumable opens a session (X-Upload-Content-Length); PUT with
        // Content-Range stores a chunk and answers 308 + Range until the last byte; "bytes */N" asks
        // for the state.
        private void Upload(HttpListenerContext context, string method)
        {
            string sessionId = context.Request.QueryString["upload_id"];
            if (method == "POST" && sessionId == null)
            {
                var body = json.Deserialize<Dictionary<string, object>>(ReadBody(context));
                string parentId = "root";
                if (body.ContainsKey("parents"))
                {
                    object first = ((System.Collections.ArrayList)body["parents"])[0];
                    parentId = first as string ?? (string)((Dictionary<string, object>)first)["id"];
                }
                var s = new Session
                {
                    ParentId = parentId,
                    Name = (string)(body.ContainsKey("name") ? body["name"] : body["title"]),
                    Length = long.Parse(context.Request.Headers["X-Upload-Content-Length"] ?? "0"),
                    Temp = Path.GetTempFileName()
                };
                sessionId = NewId();
                sessions[sessionId] = s;
                context.Response.Headers["Location"] = BaseUrl + context.Request.Url.AbsolutePath.TrimStart('/') + "?uploadType=resumable&upload_id=" + sessionId;
                WriteText(context, 200, "");
                return;
            }
            Session session;
            if (sessionId == null || !sessions.TryGetValue(sessionId, out session)) { Error(context, 404, "No such upload session"); return; }
            byte[] data = ReadBytes(context);
            string range = context.Request.Headers["Content-Range"] ?? "";
            long have = new FileInfo(session.Temp).Length;
            if (data.Length > 0)
            {
                long from = long.Parse(range.Substring(6, range.IndexOf('-') - 6));
                if (from != have) { context.Response.Headers["Range"] = "bytes=0-" + (have - 1); WriteText(context, 308, ""); return; }
                using (var f = new FileStream(session.Temp, FileMode.Append)) f.Write(data, 0, data.Length);
                have += data.Length;
            }
            if (have < session.Length)
            {
                if (have > 0) context.Response.Headers["Range"] = "bytes=0-" + (have - 1);
                WriteText(context, 308, "");
                return;
            }
            string rel = Join(idToPath[session.ParentId], session.Name);
            if (File.Exists(Full(rel))) File.Delete(Full(rel));
            File.Move(session.Temp, Full(rel));
            sessions.Remove(sessionId);
            WriteJson(context, 200, Meta(IdOf(rel)));
        }
    }
}
