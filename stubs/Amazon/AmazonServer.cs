// Stand-in for Amazon Cloud Drive, for part 009: the sign-in page (www.amazon.com/ap/oa, which
// signs the one user in at once and sends the browser back with a code), the token endpoint
// (api.amazon.com/auth/O2/token: authorization_code and refresh_token grants for the registered
// client; refresh tokens are used once and replaced), the endpoint discovery
// (drive.amazonaws.com/drive/v1/account/endpoint), the metadata API under <self>/drive/v1/ (nodes by
// filter, node, children paged with nextToken, create folder, rename by PATCH, move, trash,
// account/usage with the quota from the folder's size) and the content API under <self>/cdproxy/
// (ranged download). Every node is a file or folder under the Root folder; trashed nodes go to
// Root/.trash. Access tokens are checked on every call and last one hour.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class AmazonServer : StubServer
    {
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";
        public const long QuotaBytes = 100L * 1024 * 1024 * 1024;
        public const int PageSize = 50;
        public const string TrashFolder = ".trash";

        private readonly object sync = new object();
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();        // id -> relative path
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly HashSet<string> codes = new HashSet<string>();
        private readonly Dictionary<string, string> tempLinks = new Dictionary<string, string>();  // link key -> id
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public AmazonServer(string root) : base(root)
        {
            Directory.CreateDirectory(Path.Combine(Root, TrashFolder));
            ids[NewId()] = "";
        }

        public static void Main(string[] args)
        {
            Run(root => new AmazonServer(root), args);
        }

        /// <summary>Issues a token pair as a finished sign-in would (for an account the program already holds).</summary>
        public Dictionary<string, object> IssueTokens()
        {
            lock (sync) return Tokens();
        }

        /// <summary>Ends every access token at once, as when they expire.</summary>
        public void ExpireAccessTokens()
        {
            lock (sync) accessTokens.Clear();
        }

        /// <summary>Withdraws every refresh token (the user revoked the application).</summary>
        public void RevokeRefreshTokens()
        {
            lock (sync) refreshTokens.Clear();
        }

        private class ApiError : Exception
        {
            public int Status;
            public ApiError(int status, string message) : base(message) { Status = status; }
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            while (path.Contains("//")) path = path.Replace("//", "/");
            try
            {
                lock (sync)
                {
                    if (path == "/ap/oa") { SignInPage(context); return; }
                    if (path == "/auth/O2/token") { WriteJson(context, 200, json.Serialize(Token(Form(context)))); return; }
                    if (path.StartsWith("/templink/")) { TempLink(context, path.Substring(10)); return; }
                    CheckToken(context.Request.Headers["Authorization"]);
                    if (path == "/drive/v1/account/endpoint")
                    {
                        WriteJson(context, 200, json.Serialize(new Dictionary<string, object> {
                            { "customerExists", true }, { "metadataUrl", BaseUrl + "drive/v1/" }, { "contentUrl", BaseUrl + "cdproxy/" } }));
                        return;
                    }
                    if (path.StartsWith("/cdproxy/nodes/"))
                    {
                        string rel = PathOf(path.Substring(15));
                        if (!File.Exists(Full(rel))) throw new ApiError(404, "Not a file");
                        context.Response.Headers["Accept-Ranges"] = "bytes";
                        WriteFile(context, Full(rel));
                        return;
                    }
                    if (!path.StartsWith("/drive/v1/")) throw new ApiError(404, "Unknown path " + path);
                    int status = 200;
                    object result = Metadata(context, path.Substring(10), ref status);
                    WriteJson(context, status, json.Serialize(result));
                }
            }
            catch (ApiError e)
            {
                WriteJson(context, e.Status, json.Serialize(new Dictionary<string, object> { { "logref", Guid.NewGuid().ToString() }, { "message", e.Message }, { "code", "" } }));
            }
        }

        // ---- sign-in and tokens ----

        private void SignInPage(HttpListenerContext context)
        {
            NameValueCollection q = context.Request.QueryString;
            if (q["client_id"] != ClientId || q["response_type"] != "code") throw new ApiError(400, "Unknown client");
            string code = NewId();
            codes.Add(code);
            context.Response.Redirect(q["redirect_uri"] + "?code=" + code + "&scope=" + HttpUtility.UrlEncode(q["scope"]) + "&state=" + HttpUtility.UrlEncode(q["state"]));
        }

        private Dictionary<string, object> Token(NameValueCollection form)
        {
            if (form["client_id"] != ClientId || form["client_secret"] != ClientSecret) throw new ApiError(401, "invalid_client");
            if (form["grant_type"] == "authorization_code")
            {
                if (!codes.Remove(form["code"] ?? "")) throw new ApiError(400, "invalid_grant");
            }
            else if (form["grant_type"] == "refresh_token")
            {
                if (!refreshTokens.Remove(form["refresh_token"] ?? "")) throw new ApiError(400, "invalid_grant");
            }
            else throw new ApiError(400, "unsupported_grant_type");
            return Tokens();
        }

        private Dictionary<string, object> Tokens()
        {
            string access = "Atza|" + NewId() + NewId(), refresh = "Atzr|" + NewId() + NewId();
            accessTokens[access] = DateTime.UtcNow.AddHours(1);
            refreshTokens.Add(refresh);
            return new Dictionary<string, object> { { "access_token", access }, { "refresh_token", refresh }, { "token_type", "bearer" }, { "expires_in", 3600 } };
        }

        private void CheckToken(string header)
        {
            DateTime until;
            if (header == null || !header.StartsWith("Bearer ") || !accessTokens.TryGetValue(header.Substring(7), out until) || until < DateTime.UtcNow)
                throw new ApiError(401, "Token has expired or is not valid");
        }

        // ---- nodes ----

        private static string NewId()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private string Full(string rel) { return rel == "" ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar)); }
        private static string Combine(string a, string b) { return a == "" ? b : a + "/" + b; }
        private static string ParentOf(string rel) { int i = rel.LastIndexOf('/'); return i < 0 ? "" : rel.Substring(0, i); }
        private static bool InTrash(string rel) { return rel == TrashFolder || rel.StartsWith(TrashFolder + "/"); }

        private string IdOf(string rel)
        {
            foreach (var kv in ids) if (kv.Value == rel) return kv.Key;
            string id = NewId();
            ids[id] = rel;
            return id;
        }

        private string PathOf(string id)
        {
            string rel;
            if (!ids.TryGetValue(id, out rel) || !(File.Exists(Full(rel)) || Directory.Exists(Full(rel)))) throw new ApiError(404, "Node not found");
            return rel;
        }

        private void Moved(string from, string to)
        {
            foreach (var k in ids.Keys.ToList())
            {
                string v = ids[k];
                if (v == from) ids[k] = to;
                else if (v.StartsWith(from + "/")) ids[k] = to + v.Substring(from.Length);
            }
        }

        private static string Md5(string full)
        {
            using (var md5 = MD5.Create()) using (var s = File.OpenRead(full))
                return BitConverter.ToString(md5.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
        }

        private Dictionary<string, object> Node(string rel, bool tempLink)
        {
            string full = Full(rel);
            bool folder = Directory.Exists(full);
            string id = IdOf(rel);
            var node = new Dictionary<string, object>
            {
                { "id", id },
                { "kind", folder ? "FOLDER" : "FILE" },
                { "status", InTrash(rel) ? "TRASH" : "AVAILABLE" },
                { "isRoot", rel == "" },
                { "isShared", false },
                { "parents", rel == "" ? new List<object>() : new List<object> { IdOf(InTrash(rel) ? "" : ParentOf(rel)) } },
                { "created_date", (folder ? Directory.GetCreationTimeUtc(full) : File.GetCreationTimeUtc(full)).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") },
                { "modified_date", (folder ? Directory.GetLastWriteTimeUtc(full) : File.GetLastWriteTimeUtc(full)).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") },
            };
            if (rel != "") node["name"] = Path.GetFileName(rel);
            if (!folder)
            {
                node["content_properties"] = new Dictionary<string, object> {
                    { "size", new FileInfo(full).Length }, { "md5", Md5(full) }, { "extension", Path.GetExtension(rel).TrimStart('.') },
                    { "contentType", "application/octet-stream" } };
                if (tempLink)
                {
                    // A link to the content that works without the token for a while.
                    string key = NewId();
                    tempLinks[key] = id;
                    node["tempLink"] = node["thumbnail"] = BaseUrl + "templink/" + key + "?viewBox=1";
                }
            }
            return node;
        }

        private bool Matches(Dictionary<string, object> node, string filters)
        {
            foreach (string f in (filters ?? "").Split(new[] { ",", " AND " }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = f.IndexOf(':');
                if (i < 0) throw new ApiError(400, "Bad filter " + f);
                string key = f.Substring(0, i).Trim(), value = f.Substring(i + 1).Trim();
                object actual;
                if (key == "isTrashable") actual = !(bool)node["isRoot"];
                else if (!node.TryGetValue(key, out actual)) return false;
                if (!string.Equals(Convert.ToString(actual), value, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        private object Metadata(HttpListenerContext context, string route, ref int status)
        {
            NameValueCollection q = context.Request.QueryString;
            string method = context.Request.HttpMethod;
            string[] parts = route.Split('/');
            if (route == "account/usage")
            {
                long used = Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                return new Dictionary<string, object> { { "max_bytes_available", QuotaBytes }, { "total_bytes_used", used }, { "lastCalculated", DateTime.UtcNow.ToString("o") } };
            }
            if (route == "nodes" && method == "GET")
            {
                var all = new[] { "" }.Concat(Directory.GetFileSystemEntries(Root, "*", SearchOption.AllDirectories)
                        .Select(full => full.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/')))
                    .Where(r => !InTrash(r)).Select(r => Node(r, q["tempLink"] == "true")).Where(n => Matches(n, q["filters"])).ToList();
                return new Dictionary<string, object> { { "count", all.Count }, { "data", all } };
            }
            if (route == "nodes" && method == "POST")
            {
                var body = json.Deserialize<Dictionary<string, object>>(ReadBody(context));
                if ((body["kind"] as string) != "FOLDER") throw new ApiError(400, "Only folders are made here");
                var parents = (System.Collections.ArrayList)body["parents"];
                string parent = PathOf((string)parents[0]);
                string rel = Combine(parent, CheckName(body["name"] as string));
                if (File.Exists(Full(rel)) || Directory.Exists(Full(rel))) throw new ApiError(409, "Node with the name exists");
                Directory.CreateDirectory(Full(rel));
                status = 201;
                return Node(rel, false);
            }
            if (parts[0] == "trash" && parts.Length == 2 && method == "POST")
            {
                string rel = PathOf(parts[1]);
                if (rel == "" || InTrash(rel)) throw new ApiError(400, "Can't trash this node");
                string target = Combine(TrashFolder, parts[1] + "-" + Path.GetFileName(rel));
                if (Directory.Exists(Full(rel))) Directory.Move(Full(rel), Full(target)); else File.Move(Full(rel), Full(target));
                Moved(rel, target);
                return Node(target, false);
            }
            if (parts[0] == "nodes" && parts.Length == 2 && method == "GET") return Node(PathOf(parts[1]), q["tempLink"] == "true");
            if (parts[0] == "nodes" && parts.Length == 2 && method == "PATCH")
            {
                string rel = PathOf(parts[1]);
                var body = json.Deserialize<Dictionary<string, object>>(ReadBody(context));
                if (body.ContainsKey("name") && rel != "")
                {
                    string target = Combine(ParentOf(rel), CheckName(body["name"] as string));
                    if (target != rel) Relocate(rel, target);
                    rel = target;
                }
                return Node(rel, false);
            }
            if (parts[0] == "nodes" && parts.Length == 3 && parts[2] == "children" && method == "GET")
            {
                string rel = PathOf(parts[1]);
                var names = Directory.GetFileSystemEntries(Full(rel)).Select(Path.GetFileName)
                    .Where(n => !(rel == "" && n == TrashFolder)).OrderBy(n => n, StringComparer.Ordinal).ToList();
                int start = string.IsNullOrEmpty(q["startToken"]) ? 0 : int.Parse(q["startToken"]);
                var page = names.Skip(start).Take(PageSize).Select(n => Node(Combine(rel, n), false)).Where(n => Matches(n, q["filters"])).ToList();
                var result = new Dictionary<string, object> { { "count", names.Count }, { "data", page } };
                if (start + PageSize < names.Count) result["nextToken"] = (start + PageSize).ToString();
                return result;
            }
            if (parts[0] == "nodes" && parts.Length == 3 && parts[2] == "children" && method == "POST")
            {
                string dest = PathOf(parts[1]);
                var body = json.Deserialize<Dictionary<string, object>>(ReadBody(context));
                string rel = PathOf(body["childId"] as string);
                if (IdOf(ParentOf(rel)) != (body["fromParent"] as string)) throw new ApiError(400, "fromParent is not the node's parent");
                if (Directory.Exists(Full(rel)) && (dest + "/").StartsWith(rel + "/")) throw new ApiError(400, "Can't move a folder into itself");
                string target = Combine(dest, Path.GetFileName(rel));
                Relocate(rel, target);
                return Node(target, false);
            }
            throw new ApiError(404, "Unknown call " + method + " " + route);
        }

        private static string CheckName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == "." || name == "..") throw new ApiError(400, "Invalid name");
            return name;
        }

        private void Relocate(string rel, string target)
        {
            if (File.Exists(Full(target)) || Directory.Exists(Full(target))) throw new ApiError(409, "Node with the name exists");
            if (Directory.Exists(Full(rel))) Directory.Move(Full(rel), Full(target)); else File.Move(Full(rel), Full(target));
            Moved(rel, target);
        }

        private void TempLink(HttpListenerContext context, string key)
        {
            string id;
            if (!tempLinks.TryGetValue(key, out id)) throw new ApiError(404, "Link expired");
            context.Response.Headers["Accept-Ranges"] = "bytes";
            WriteFile(context, Full(PathOf(id)));
        }
    }
}
