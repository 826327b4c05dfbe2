// Stand-in for Cloud Mail.Ru, for part 016. One listener serves two hosts under path prefixes (map
// them with the ServiceRedirects setting, see Redirects):
//   https://auth.mail.ru/  -> /auth/   cgi-bin/auth: Login, Domain and Password in a form; a good set
//                                      gets the session cookie Mpop (issued here).
//   https://cloud.mail.ru/ -> /cloud/  api/m1/tokens (POST with the session cookie): an access token;
//                                      api/m1/folder?access_token=&home= (GET): the folder and its list;
//                                      api/m1/file/rename|copy|move|remove|publish and
//                                      api/m1/folder/add (POST): the operations on Root;
//                                      api/m1/user/space?access_token= (GET): QuotaBytes in total, used =
//                                      the bytes of Root's files.
// Answers are {"status": code, "body": ...}; the part counts an answer holding 200 as success. The
// token travels as access_token, except in folder/add, whose body is a JSON fragment that carries it
// as "folder". Paths are "/a/b"; the root is "/".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class MailRuServer : StubServer
    {
        public const string User = "tester@mail.ru";
        public const string Password = "mailru-pass";
        public const long QuotaBytes = 8L * 1024 * 1024 * 1024;

        private readonly object sync = new object();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly Dictionary<string, string> links = new Dictionary<string, string>();   // path -> weblink
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public MailRuServer(string root) : base(root)
        {
        }

        /// <summary>The ServiceRedirects value that sends the part's hosts here.</summary>
        public string Redirects
        {
            get { return "https://auth.mail.ru/=" + BaseUrl + "auth/;https://cloud.mail.ru/=" + BaseUrl + "cloud/"; }
        }

        /// <summary>The weblink of a published path, or null.</summary>
        public string LinkOf(string path)
        {
            lock (sync) return links.ContainsKey(path) ? links[path] : null;
        }

        protected override void Handle(HttpListenerContext context)
        {
            string route = context.Request.Url.AbsolutePath;
            if (route == "/auth/cgi-bin/auth")
            {
                var form = Form(context);
                if (form["Login"] + "@" + form["Domain"] != User || form["Password"] != Password)
                {
                    WriteText(context, 200, "<html><body>Incorrect login or password</body></html>", "text/html");
                    return;
                }
                string session = Guid.NewGuid().ToString("N");
                lock (sync) sessions.Add(session);
                context.Response.Headers.Add("Set-Cookie", "Mpop=" + session + "; Path=/");
                WriteText(context, 200, "<html><body>ok</body></html>", "text/html");
                return;
            }
            if (route == "/cloud/api/m1/tokens")
            {
                Cookie cookie = context.Request.Cookies["Mpop"];
                bool live;
                lock (sync) live = cookie != null && sessions.Contains(cookie.Value);
                if (!live) { Answer(context, 403, "user"); return; }
                string token = Guid.NewGuid().ToString("N");
                lock (sync) tokens.Add(token);
                Answer(context, 200, new Dictionary<string, object> { { "token", token } });
                return;
            }
            if (route == "/cloud/api/m1/folder" && context.Request.HttpMethod == "GET")
            {
                if (!Issued(context.Request.QueryString["access_token"])) { Answer(context, 403, "token"); return; }
                string home = Normal(context.Request.QueryString["home"]);
                if (!Directory.Exists(Disk(home))) { Answer(context, 404, "not_exists"); return; }
                var folder = Item(home);
                folder["list"] = new DirectoryInfo(Disk(home)).GetFileSystemInfos().OrderBy(i => i.Name, StringComparer.Ordinal)
                    .Select(i => Item(Combine(home, i.Name))).ToList();
                Answer(context, 200, folder);
                return;
            }
            if (route == "/cloud/api/m1/user/space" && context.Request.HttpMethod == "GET")
            {
                if (!Issued(context.Request.QueryString["access_token"])) { Answer(context, 403, "token"); return; }
                long used = Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
                Answer(context, 200, new Dictionary<string, object> { { "overquota", used > QuotaBytes }, { "bytes_total", QuotaBytes }, { "bytes_used", used } });
                return;
            }
            if (route == "/cloud/api/m1/folder/add" && context.Request.HttpMethod == "POST")
            {
                var fragment = json.Deserialize<Dictionary<string, object>>("{" + ReadBody(context) + "}");
                if (!Issued(fragment["folder"] as string)) { Answer(context, 403, "token"); return; }
                string home = Normal(HttpUtility.UrlDecode((string)fragment["home"]));
                if (Exists(home)) { Answer(context, 400, "exists"); return; }
                if (!Directory.Exists(Path.GetDirectoryName(Disk(home)))) { Answer(context, 404, "not_exists"); return; }
                Directory.CreateDirectory(Disk(home));
                Answer(context, 200, home);
                return;
            }
            if (route.StartsWith("/cloud/api/m1/file/") && context.Request.HttpMethod == "POST")
            {
                var form = Form(context);
                if (!Issued(form["access_token"])) { Answer(context, 403, "token"); return; }
                FileOperation(context, route.Substring("/cloud/api/m1/file/".Length), Normal(form["home"]), form);
                return;
            }
            WriteText(context, 404, "Not Found");
        }

        private void FileOperation(HttpListenerContext context, string operation, string home, System.Collections.Specialized.NameValueCollection form)
        {
            if (home == "/" || !Exists(home)) { Answer(context, 404, "not_exists"); return; }
            string target = null;
            if (operation == "rename") target = Combine(home.Substring(0, home.LastIndexOf('/')), form["name"]);
            if (operation == "copy" || operation == "move")
            {
                string folder = Normal(form["folder"]);
                if (!Directory.Exists(Disk(folder)) || (folder + "/").StartsWith(home + "/")) { Answer(context, 400, "invalid"); return; }
                target = Combine(folder, Path.GetFileName(Disk(home)));
            }
            if (target != null && Exists(target)) { Answer(context, 400, "exists"); return; }
            bool isDir = Directory.Exists(Disk(home));
            switch (operation)
            {
                case "rename":
                case "move":
                    if (isDir) Directory.Move(Disk(home), Disk(target)); else File.Move(Disk(home), Disk(target));
                    break;
                case "copy":
                    if (isDir) CopyDirectory(Disk(home), Disk(target)); else File.Copy(Disk(home), Disk(target));
                    break;
                case "remove":
                    if (isDir) Directory.Delete(Disk(home), true); else File.Delete(Disk(home));
                    break;
                case "publish":
                    lock (sync) if (!links.ContainsKey(home)) links[home] = Guid.NewGuid().ToString("N").Substring(0, 4) + "/" + Guid.NewGuid().ToString("N").Substring(0, 9);
                    Answer(context, 200, LinkOf(home));
                    return;
                default:
                    WriteText(context, 404, "Not Found");
                    return;
            }
            Answer(context, 200, target ?? home);
        }

        private bool Issued(string token)
        {
            lock (sync) return token != null && tokens.Contains(token);
        }

        private Dictionary<string, object> Item(string path)
        {
            bool isDir = Directory.Exists(Disk(path));
            var item = new Dictionary<string, object>
            {
                { "kind", isDir ? "folder" : "file" }, { "id", path }, { "name", path == "/" ? "/" : Path.GetFileName(Disk(path)) },
                { "size", isDir ? Directory.GetFiles(Disk(path), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : new FileInfo(Disk(path)).Length }
            };
            if (!isDir) item["mtime"] = (long)(File.GetLastWriteTimeUtc(Disk(path)) - new DateTime(1970, 1, 1)).TotalSeconds;
            return item;
        }

        private void Answer(HttpListenerContext context, int status, object body)
        {
            WriteJson(context, status, json.Serialize(new Dictionary<string, object> { { "status", status }, { "body", body } }));
        }

        private static string Normal(string path)
        {
            path = "/" + (path ?? "").Trim('/');
            while (path.Contains("//")) path = path.Replace("//", "/");
            return path;
        }

        private static string Combine(string folder, string name)
        {
            return Normal(folder + "/" + name);
        }

        private bool Exists(string path)
        {
            return File.Exists(Disk(path)) || Directory.Exists(Disk(path));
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

        public static void Main(string[] args)
        {
            StubServer.Run(root => new MailRuServer(root), args);
        }
    }
}
