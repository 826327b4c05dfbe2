// Stand-in for the Copy service, for part 002. One listener serves three hosts under path prefixes
// (map them with the ServiceRedirects setting):
//   https://auth.example/  -> /auth/   sign-in: ...air2_cp_oauth.php?ac=register gives an app id and a
//                                      client token; ...air1_index_secret.php exchanges the code of the
//                                      login page (carried in the User-Agent with the client token) for
//                                      the account's two tokens, returned as appId/clientToken.
//   https://login.example/ -> /login/  login.html?appid=A: the sign-in page; it answers with a redirect
//                                      to login.html?code=C&appId=A.
//   https://copy.example/  -> /copy/   roots (each folder at the top of Root is a root) and account
//                                      (quota from the folder's size, the user's name); both want the
//                                      Cookie "web=W; weap=P" with a pair of tokens issued here.
// The folder, file, upload and download calls of the part sign their requests with hidden strings
// and never reach a server, so they have no routes here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class CopyServer : StubServer
    {
        public const long QuotaBytes = 15L * 1024 * 1024 * 1024;
        public const string FirstName = "Test";
        public const string LastName = "User";

        private readonly object sync = new object();
        private readonly Dictionary<string, string> clients = new Dictionary<string, string>();   // client token -> app id
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>();     // code -> app id
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();    // web -> weap
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public CopyServer(string root) : base(root)
        {
        }

        /// <summary>The ServiceRedirects value that sends the part's hosts here.</summary>
        public string Redirects
        {
            get { return "https://auth.example/=" + BaseUrl + "auth/;https://login.example/=" + BaseUrl + "login/;https://copy.example/=" + BaseUrl + "copy/"; }
        }

        /// <summary>Issues a pair of account tokens (web, weap), as the sign-in exchange does.</summary>
        public string[] IssueTokens()
        {
            lock (sync)
            {
                string web = NewToken(), weap = NewToken();
                tokens[web] = weap;
                return new[] { web, weap };
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path.StartsWith("/auth/") && path.EndsWith("/air2_cp_oauth.php") && context.Request.QueryString["ac"] == "register")
            {
                string appId = NewToken(), clientToken = NewToken();
                lock (sync) clients[clientToken] = appId;
                WriteJson(context, 200, "{\"appId\": \"" + appId + "\", \"clientToken\": \"" + clientToken + "\"}");
            }
            else if (path.StartsWith("/auth/") && path.EndsWith("/air1_index_secret.php"))
            {
                string agent = context.Request.UserAgent ?? "";
                string code = Regex.Match(agent, "code/(\\S*)").Groups[1].Value;
                string clientToken = Regex.Match(agent, "clientToken/(\\S*)").Groups[1].Value;
                string[] pair;
                lock (sync)
                {
                    string appId;
                    if (!codes.TryGetValue(code, out appId) || !clients.ContainsKey(clientToken) || clients[clientToken] != appId)
                    {
                        WriteJson(context, 401, "{\"error\": \"invalid code\"}");
                        return;
                    }
                    codes.Remove(code);
                    pair = IssueTokens();
                }
                WriteJson(context, 200, "{\"appId\": \"" + pair[0] + "\", \"clientToken\": \"" + pair[1] + "\"}");
            }
            else if (path == "/login/login.html" && context.Request.QueryString["appid"] != null)
            {
                string appId = context.Request.QueryString["appid"], code = NewToken();
                lock (sync) codes[code] = appId;
                context.Response.Redirect("login.html?code=" + code + "&appId=" + appId);
            }
            else if (path == "/copy/roots" || path == "/copy/account")
            {
                if (!SignedIn(context.Request.Headers["Cookie"]))
                {
                    WriteJson(context, 401, "{\"error\": \"not signed in\"}");
                }
                else if (path == "/copy/roots")
                {
                    var roots = Directory.GetDirectories(Root).Select(d => new Dictionary<string, object> {
                        { "id", "/" + Path.GetFileName(d) }, { "name", Path.GetFileName(d) }, { "type", "folder" },
                        { "create_time", (int)(Directory.GetCreationTimeUtc(d) - new DateTime(1970, 1, 1)).TotalSeconds } });
                    WriteJson(context, 200, json.Serialize(new Dictionary<string, object> { { "satisfies", roots.ToList() } }));
                }
                else
                {
                    long used = new DirectoryInfo(Root).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                    WriteJson(context, 200, json.Serialize(new Dictionary<string, object> {
                        { "quota", new Dictionary<string, object> { { "max_bytes", QuotaBytes }, { "size_bytes", used } } },
                        { "first_name", FirstName }, { "last_name", LastName } }));
                }
            }
            else
            {
                WriteText(context, 404, "not found");
            }
        }

        private bool SignedIn(string cookie)
        {
            string web = Regex.Match(cookie ?? "", "(?:^|;\\s*)web=([^;]*)").Groups[1].Value;
            string weap = Regex.Match(cookie ?? "", "(?:^|;\\s*)weap=([^;]*)").Groups[1].Value;
            lock (sync) return tokens.ContainsKey(web) && tokens[web] == weap;
        }

        private static string NewToken()
        {
            byte[] bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public static void Main(string[] args)
        {
            Run(root => new CopyServer(root), args);
        }
    }
}
