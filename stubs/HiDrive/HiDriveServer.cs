// Stand-in for the HiDrive REST API 2.1 (https://api.hidrive.strato.com/2.1/...), for part 008, as
// the part's folder, file, uploader and downloader call it. The account's files are the Root
// folder; every folder and file gets an id ("b" + number) that follows it through renames and
// moves. Every request wants "Authorization: Bearer TOKEN" with a token issued here (IssueToken, or
// the sign-in of the part's window on www.hidrive.strato.com: GET oauth2/authorize sends the browser
// back to redirect_uri#code/CODE, POST oauth2/token trades the code, with the client id and secret
// the part holds, for an access token); errors answer with an HTTP status and {"code": "N", "msg": "..."}. Routes: GET dir (pid or
// path=/, members=dir,file, limit=offset,count, fields=rshare for the folder's shares), POST dir
// (pid, path: create), DELETE dir (pid, recursive), POST dir/rename (pid, name), dir/move and
// dir/copy (src_id, dst = the new name, dst_id, on_exist=autoname); PUT file?dir_id=&name= (the
// raw body is the file; replaces one of that name), GET file?pid= (the content, with ranges),
// DELETE file (pid), POST file/rename/ (pid, newname), file/move/ and file/copy/ (pid, name, dst =
// the target folder's id), file/touch/ (pid, mtime), file/url?pid= (a direct link), and
// file/thumbnail/?pid= (an image file's own bytes); share: POST share (pid) makes a link for a folder
// or file, GET share?id= gives its uri, GET share?pid= lists an item's links, POST share/link?id=
// gives a link's url; a link serves the file here, or a plain listing of the folder. GET user/me
// gives the user's alias (Alias), GET zone the space: quota (QuotaBytes) and what the folder leaves free.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class HiDriveServer : StubServer
    {
        public const string ClientId = "YOUR_CLIENT_ID", ClientSecret = "YOUR_CLIENT_SECRET", Alias = "user";
        public const long QuotaBytes = 5L * 1024 * 1024 * 1024;

        private readonly object sync = new object();
        private readonly HashSet<string> codes = new HashSet<string>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly List<string> ids = new List<string> { "" };   // index = id number, value = path under Root
        private readonly Dictionary<string, string> shares = new Dictionary<string, string>();   // share id -> folder path
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public HiDriveServer(string root) : base(root)
        {
        }

        /// <summary>The ServiceRedirects value that sends the part's host here.</summary>
        public string Redirects { get { return "https://api.hidrive.strato.com/=" + BaseUrl + ";https://www.hidrive.strato.com/=" + BaseUrl; } }

        /// <summary>Issues a bearer token, as the service's OAuth2 sign-in does.</summary>
        public string IssueToken()
        {
            byte[] bytes = new byte[20];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            string token = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            lock (sync) tokens.Add(token);
            return token;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string route = request.Url.AbsolutePath.Trim('/');
            if (route.StartsWith("2.1/")) route = route.Substring(4);
            var form = request.HttpMethod == "POST" || request.HttpMethod == "DELETE" ? Form(context) : request.QueryString;
            var query = request.QueryString;
            lock (sync)
            {
                if (route.StartsWith("shared/") && shares.ContainsKey(route.Substring(7)))
                {
                    string shared = Full(shares[route.Substring(7)]);
                    if (File.Exists(shared)) WriteFile(context, shared);
                    else WriteText(context, 200, string.Join("\n", Directory.GetFileSystemEntries(shared).Select(Path.GetFileName)));
                    return;
                }
                if (route == "oauth2/authorize" && query["client_id"] == ClientId && query["redirect_uri"] != null)
                {
                    string code = Guid.NewGuid().ToString("N");
                    codes.Add(code);
                    context.Response.Redirect(query["redirect_uri"] + "#code/" + code);
                    return;
                }
                if (route == "oauth2/token")
                {
                    if (form["client_id"] != ClientId || form["client_secret"] != ClientSecret || form["grant_type"] != "authorization_code" || !codes.Remove(form["code"] ?? ""))
                        WriteJson(context, 400, "{\"error\": \"invalid_grant\"}");
                    else
                        Reply(context, new Dictionary<string, object> { { "access_token", IssueToken() }, { "token_type", "Bearer" }, { "expires_in", 3600 }, { "refresh_token", Guid.NewGuid().ToString("N") } });
                    return;
                }
                string auth = request.Headers["Authorization"] ?? "";
                if (!auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7)))
                {
                    Error(context, 401, "Unauthorized");
                    return;
                }
                string dir = Item(query["pid"] ?? form["pid"], true) ?? (query["path"] == "/" ? "" : null);
                string file = Item(query["pid"] ?? form["pid"], false);
                switch (request.HttpMethod + " " + route.TrimEnd('/'))
                {
                    case "GET dir":
                        if (dir == null) { Error(context, 404, "Not Found"); break; }
                        if (query["fields"] == "rshare")
                        {
                            var list = shares.Where(s => s.Value == dir).Select(s => (object)new Dictionary<string, object> { { "id", s.Key }, { "status", "valid" }, { "share_type", "sharedir" }, { "ttl", 2592000 } }).ToList();
                            Reply(context, new Dictionary<string, object> { { "rshare", list } });
                            break;
                        }
                        var meta = Meta(dir);
                        string[] limit = (query["limit"] ?? "0,100000").Split(',');
                        meta["members"] = Directory.GetDirectories(Full(dir)).OrderBy(d => d).Concat(Directory.GetFiles(Full(dir)).OrderBy(f => f))
                            .Skip(int.Parse(limit[0])).Take(int.Parse(limit[1])).Select(p => (object)Meta(Join(dir, Path.GetFileName(p)))).ToList();
                        Reply(context, meta);
                        break;
                    case "POST dir":
                        if (dir == null) { Error(context, 404, "Not Found"); break; }
                        string created = Join(dir, form["path"]);
                        if (Exists(created)) { Error(context, 409, "Conflict"); break; }
                        Directory.CreateDirectory(Full(created));
                        Reply(context, Meta(created));
                        break;
                    case "DELETE dir":
                        if (dir == null || dir == "") { Error(context, 404, "Not Found"); break; }
                        if (form["recursive"] != "true" && Directory.EnumerateFileSystemEntries(Full(dir)).Any()) { Error(context, 409, "Conflict"); break; }
                        Directory.Delete(Full(dir), true);
                        context.Response.StatusCode = 204;
                        break;
                    case "POST dir/rename":
                    case "POST file/rename":
                        string from = route.StartsWith("dir") ? dir : file;
                        if (from == null || from == "") { Error(context, 404, "Not Found"); break; }
                        Moved(context, from, Join(Parent(from), form["newname"] ?? form["name"]), false, false);
                        break;
                    case "POST dir/move":
                    case "POST dir/copy":
                        string source = Item(form["src_id"], true), target = Item(form["dst_id"], true);
                        if (source == null || source == "" || target == null) { Error(context, 404, "Not Found"); break; }
                        Moved(context, source, Join(target, form["dst"]), route.EndsWith("copy"), form["on_exist"] == "autoname");
                        break;
                    case "POST file/move":
                    case "POST file/copy":
                        string into = Item(form["dst"], true);
                        if (file == null || into == null) { Error(context, 404, "Not Found"); break; }
                        Moved(context, file, Join(into, form["name"]), route.StartsWith("file/copy"), false);
                        break;
                    case "POST file/touch":
                        if (file == null) { Error(context, 404, "Not Found"); break; }
                        File.SetLastWriteTimeUtc(Full(file), new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(long.Parse(form["mtime"])));
                        Reply(context, Meta(file));
                        break;
                    case "PUT file":
                        string folder = Item(query["dir_id"], true);
                        if (folder == null) { Error(context, 404, "Not Found"); break; }
                        string uploaded = Join(folder, query["name"]);
                        if (Directory.Exists(Full(uploaded))) { Error(context, 409, "Conflict"); break; }
                        File.WriteAllBytes(Full(uploaded), ReadBytes(context));
                        Reply(context, Meta(uploaded));
                        break;
                    case "GET file":
                        if (file == null) { Error(context, 404, "Not Found"); break; }
                        WriteFile(context, Full(file));
                        break;
                    case "DELETE file":
                        if (file == null) { Error(context, 404, "Not Found"); break; }
                        File.Delete(Full(file));
                        context.Response.StatusCode = 204;
                        break;
                    case "POST share":
                    case "GET file/url":
                        if ((dir ?? file) == null) { Error(context, 404, "Not Found"); break; }
                        string share = Guid.NewGuid().ToString("N").Substring(0, 12);
                        shares[share] = dir ?? file;
                        Reply(context, new Dictionary<string, object> { { "id", share }, { "uri", BaseUrl + "shared/" + share }, { "url", BaseUrl + "shared/" + share } });
                        break;
                    case "GET share":
                        if (query["pid"] != null)
                        {
                            if ((dir ?? file) == null) { Error(context, 404, "Not Found"); break; }
                            var links = shares.Where(l => l.Value == (dir ?? file)).Select(l => (object)new Dictionary<string, object> { { "id", l.Key }, { "method", "GET" }, { "group_type", "role:everyone" } }).ToList();
                            Reply(context, new Dictionary<string, object> { { "shareable_links", links } });
                            break;
                        }
                        if (!shares.ContainsKey(query["id"] ?? "")) { Error(context, 404, "Not Found"); break; }
                        Reply(context, new Dictionary<string, object> { { "id", query["id"] }, { "uri", BaseUrl + "shared/" + query["id"] } });
                        break;
                    case "POST share/link":
                        if (!shares.ContainsKey(query["id"] ?? "")) { Error(context, 404, "Not Found"); break; }
                        Reply(context, new Dictionary<string, object> { { "id", query["id"] }, { "url", BaseUrl + "shared/" + query["id"] } });
                        break;
                    case "GET user/me":
                        Reply(context, new Dictionary<string, object> { { "alias", Alias } });
                        break;
                    case "GET zone":
                        long used = Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                        WriteJson(context, 200, json.Serialize(new List<object> { new Dictionary<string, object> { { "quota", QuotaBytes }, { "used", used }, { "available", QuotaBytes - used } } }));
                        break;
                    case "GET file/thumbnail":
                        if (file == null) { Error(context, 404, "Not Found"); break; }
                        WriteFile(context, Full(file));
                        break;
                    default:
                        Error(context, 404, "Not Found");
                        break;
                }
            }
        }

        /// <summary>Moves or copies a folder or file to a new path; autoname picks a free name on a clash.</summary>
        private void Moved(HttpListenerContext context, string from, string to, bool copy, bool autoname)
        {
            bool folder = Directory.Exists(Full(from));
            if (folder && (to + "/").StartsWith(from + "/")) { Error(context, 409, "Conflict"); return; }
            for (int n = 1; autoname && Exists(to); n++) to = Join(Parent(to), Path.GetFileName(to) + " (" + n + ")");
            if (Exists(to)) { Error(context, 409, "Conflict"); return; }
            if (copy && folder) CopyFolder(Full(from), Full(to));
            else if (copy) File.Copy(Full(from), Full(to));
            else
            {
                if (folder) Directory.Move(Full(from), Full(to)); else File.Move(Full(from), Full(to));
                for (int i = 0; i < ids.Count; i++)
                    if (ids[i] == from) ids[i] = to;
                    else if (ids[i].StartsWith(from + "/")) ids[i] = to + ids[i].Substring(from.Length);
            }
            Reply(context, Meta(to));
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>The path under Root of the folder (or file) with that id, or null.</summary>
        private string Item(string id, bool folder)
        {
            int index;
            if (id == null || !id.StartsWith("b") || !int.TryParse(id.Substring(1), out index) || index < 0 || index >= ids.Count) return null;
            return (folder ? Directory.Exists(Full(ids[index])) : File.Exists(Full(ids[index]))) ? ids[index] : null;
        }

        private string Id(string path)
        {
            int index = ids.IndexOf(path);
            if (index < 0) { ids.Add(path); index = ids.Count - 1; }
            return "b" + index;
        }

        private Dictionary<string, object> Meta(string path)
        {
            bool folder = Directory.Exists(Full(path));
            var info = folder ? (FileSystemInfo)new DirectoryInfo(Full(path)) : new FileInfo(Full(path));
            var meta = new Dictionary<string, object> {
                { "name", Uri.EscapeDataString(path == "" ? "root" : Path.GetFileName(path)) }, { "id", Id(path) }, { "type", folder ? "dir" : "file" },
                { "ctime", Unix(info.CreationTimeUtc) }, { "mtime", Unix(info.LastWriteTimeUtc) },
                { "size", folder ? Directory.GetFiles(Full(path), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : ((FileInfo)info).Length } };
            if (path != "") meta["parent_id"] = Id(Parent(path));
            return meta;
        }

        private static long Unix(DateTime time)
        {
            return (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private string Full(string path) { return Path.Combine(Root, path); }

        private bool Exists(string path) { return File.Exists(Full(path)) || Directory.Exists(Full(path)); }

        private static string Join(string folder, string name) { return folder == "" ? name : folder + "/" + name; }

        private static string Parent(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? "" : path.Substring(0, slash);
        }

        private void Reply(HttpListenerContext context, Dictionary<string, object> body)
        {
            WriteJson(context, 200, json.Serialize(body));
        }

        private static void Error(HttpListenerContext context, int status, string message)
        {
            WriteJson(context, status, "{\"code\": \"" + status + "\", \"msg\": \"" + message + "\"}");
        }

        public static void Main(string[] args)
        {
            Run(root => new HiDriveServer(root), args);
        }
    }
}
