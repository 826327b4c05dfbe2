// Stand-in for Baidu's PCS REST API and its sign-in, for part 019. Both hosts
// (https://pcs.baidu.com/ and https://openapi.baidu.com/) are pointed here. The drive is the
// Root folder ("/" is Root). Sign-in: GET /oauth/2.0/authorize?response_type=token&redirect_uri=..
// answers with a redirect to redirect_uri#access_token=..&expires_in=..&refresh_token=..&state=..
// (the implicit grant the login window reads); POST /oauth/2.0/token with
// grant_type=authorization_code&code=<refresh token> issues new tokens. Every other call needs a
// token it issued (access_token parameter), else {"error_code":110} with 401.
// PCS: quota?method=info (quota, used = the folder's size), passport/users/getInfo,
// file?method=list|mkdir|move|copy|delete|download (with ranges)|search, thumbnail?method=generate.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class BaiduServer : StubServer
    {
        public const string UserName = "baidu_user";
        public const long QuotaBytes = 2L * 1024 * 1024 * 1024 * 1024;
        public const int ExpiresIn = 2592000;

        private readonly HashSet<string> accessTokens = new HashSet<string>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private long requestId;

        public BaiduServer(string root) : base(root)
        {
        }

        /// <summary>Issues a token pair, as a finished sign-in does.</summary>
        public Dictionary<string, object> IssueTokens()
        {
            var tokens = new Dictionary<string, object> { { "access_token", NewToken() }, { "refresh_token", NewToken() }, { "expires_in", ExpiresIn } };
            lock (accessTokens)
            {
                accessTokens.Add((string)tokens["access_token"]);
                refreshTokens.Add((string)tokens["refresh_token"]);
            }
            return tokens;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string route = context.Request.Url.AbsolutePath;
            if (route == "/oauth/2.0/authorize")
            {
                var tokens = IssueTokens();
                context.Response.Redirect(query["redirect_uri"] + "#" + string.Join("&", tokens.Select(t => t.Key + "=" + t.Value)) + "&state=" + query["state"]);
                return;
            }
            if (route == "/oauth/2.0/token")
            {
                var form = Form(context);
                bool known;
                lock (accessTokens) known = refreshTokens.Remove(form["code"] ?? "");
                if (form["grant_type"] != "authorization_code" || !known)
                    Error(context, 400, 31023, "invalid grant");
                else
                    WriteJson(context, 200, json.Serialize(IssueTokens()));
                return;
            }
            bool signedIn;
            lock (accessTokens) signedIn = accessTokens.Contains(query["access_token"] ?? "");
            if (!signedIn)
            {
                Error(context, 401, 110, "Access token invalid or no longer valid");
                return;
            }
            switch (route + "?" + query["method"])
            {
                case "/rest/2.0/passport/users/getInfo?":
                    Reply(context, new Dictionary<string, object> { { "uname", UserName } });
                    return;
                case "/rest/2.0/pcs/quota?info":
                    long used = new DirectoryInfo(Root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                    Reply(context, new Dictionary<string, object> { { "quota", QuotaBytes }, { "used", used } });
                    return;
                case "/rest/2.0/pcs/file?list":
                    string folder = Local(query["path"]);
                    if (!Directory.Exists(folder)) { NotFound(context); return; }
                    Reply(context, new Dictionary<string, object> { { "list", Entries(new DirectoryInfo(folder), false, null) } });
                    return;
                case "/rest/2.0/pcs/file?search":
                    string under = Local(query["path"]);
                    if (!Directory.Exists(under)) { NotFound(context); return; }
                    Reply(context, new Dictionary<string, object> { { "list", Entries(new DirectoryInfo(under), query["re"] == "1", query["wd"] ?? "") } });
                    return;
                case "/rest/2.0/pcs/file?mkdir":
                    string created = Local(query["path"]);
                    if (Directory.Exists(created) || File.Exists(created)) { Error(context, 400, 31061, "file already exists"); return; }
                    Directory.CreateDirectory(created);
                    Reply(context, Entry(new DirectoryInfo(created)));
                    return;
                case "/rest/2.0/pcs/file?move":
                case "/rest/2.0/pcs/file?copy":
                    string from = Local(query["from"]), to = Local(query["to"]);
                    if (!Directory.Exists(from) && !File.Exists(from)) { NotFound(context); return; }
                    if (Directory.Exists(to) || File.Exists(to) || !Directory.Exists(Path.GetDirectoryName(to))) { Error(context, 400, 31061, "file already exists"); return; }
                    if (query["method"] == "move")
                    {
                        if (Directory.Exists(from)) Directory.Move(from, to); else File.Move(from, to);
                    }
                    else if (Directory.Exists(from)) CopyFolder(from, to);
                    else File.Copy(from, to);
                    Reply(context, new Dictionary<string, object> { { "extra", new Dictionary<string, object> { { "list", new[] { new Dictionary<string, object> { { "from", query["from"] }, { "to", query["to"] } } } } } } });
                    return;
                case "/rest/2.0/pcs/file?delete":
                    string gone = Local(query["path"]);
                    if (Directory.Exists(gone)) Directory.Delete(gone, true);
                    else if (File.Exists(gone)) File.Delete(gone);
                    else { NotFound(context); return; }
                    Reply(context, new Dictionary<string, object>());
                    return;
                case "/rest/2.0/pcs/file?download":
                    string file = Local(query["path"]);
                    if (!File.Exists(file)) { NotFound(context); return; }
                    WriteFile(context, file);
                    return;
                case "/rest/2.0/pcs/thumbnail?generate":
                    string image = Local(query["path"]);
                    if (!File.Exists(image)) { NotFound(context); return; }
                    using (var original = Image.FromFile(image))
                    using (var thumbnail = original.GetThumbnailImage(Math.Min(int.Parse(query["width"]), original.Width), Math.Min(int.Parse(query["height"]), original.Height), null, IntPtr.Zero))
                    using (var output = new MemoryStream())
                    {
                        thumbnail.Save(output, ImageFormat.Jpeg);
                        WriteBytes(context, 200, output.ToArray(), "image/jpeg");
                    }
                    return;
                default:
                    Error(context, 400, 3, "Unsupported openapi method");
                    return;
            }
        }

        /// <summary>The local path of a drive path; "//" counts as "/", and nothing leaves Root.</summary>
        private string Local(string path)
        {
            var parts = (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".." || p == ".")) throw new ArgumentException("bad path");
            return parts.Length == 0 ? Root : Path.Combine(Root, Path.Combine(parts));
        }

        private string Remote(FileSystemInfo item)
        {
            return "/" + item.FullName.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        private object[] Entries(DirectoryInfo folder, bool recursive, string word)
        {
            var items = folder.EnumerateFileSystemInfos("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            if (word != null) items = items.Where(i => i.Name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
            return items.OrderBy(i => i.Name).Select(Entry).ToArray();
        }

        private Dictionary<string, object> Entry(FileSystemInfo item)
        {
            var entry = new Dictionary<string, object> {
                { "fs_id", Math.Abs((long)item.FullName.GetHashCode()) }, { "path", Remote(item) },
                { "ctime", Seconds(item.CreationTimeUtc) }, { "mtime", Seconds(item.LastWriteTimeUtc) },
                { "isdir", item is DirectoryInfo ? 1 : 0 } };
            var file = item as FileInfo;
            if (file != null)
            {
                entry["size"] = file.Length;
                using (var md5 = MD5.Create())
                using (var stream = file.OpenRead())
                    entry["md5"] = string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
            return entry;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private static int Seconds(DateTime utc)
        {
            return (int)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private void Reply(HttpListenerContext context, Dictionary<string, object> body)
        {
            body["request_id"] = System.Threading.Interlocked.Increment(ref requestId);
            WriteJson(context, 200, json.Serialize(body));
        }

        private void NotFound(HttpListenerContext context)
        {
            Error(context, 404, 31066, "file does not exist");
        }

        private void Error(HttpListenerContext context, int status, int code, string message)
        {
            WriteJson(context, status, json.Serialize(new Dictionary<string, object> { { "error_code", code }, { "error_msg", message }, { "request_id", System.Threading.Interlocked.Increment(ref requestId) } }));
        }

        private static string NewToken()
        {
            var bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return HttpServerUtility.UrlTokenEncode(bytes);
        }

        public static void Main(string[] args)
        {
            Run(root => new BaiduServer(root), args);
        }
    }
}
