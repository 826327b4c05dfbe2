// Stand-in for the 4shared web sign-in (https://www.4shared.com/web/login), for part 003, as the
// part's login form calls it. A POST without sign-in data answers with a page that sends the
// browser to the login page (Document.location.replace("/web/login.jsp?t=T")) and holds a
// challenge (var challenge = '...'); a POST whose User-Agent carries "t/T challenge/C" of such a
// page answers with the account's two tokens in the same two places. The folder, file, upload and
// download requests of the part are signed with hidden strings and never reach a server, so they
// have no routes here.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Stubs
{
    public class FourSharedServer : StubServer
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, string> challenges = new Dictionary<string, string>();   // t -> challenge
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();     // token -> session

        public FourSharedServer(string root) : base(root)
        {
        }

        /// <summary>The ServiceRedirects value that sends the part's host here.</summary>
        public string Redirects { get { return "https://www.4shared.com/=" + BaseUrl; } }

        /// <summary>True when the token and session were issued here.</summary>
        public bool Issued(string token, string session)
        {
            lock (sync) return sessions.ContainsKey(token) && sessions[token] == session;
        }

        protected override void Handle(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != "/web/login" || context.Request.HttpMethod != "POST")
            {
                WriteText(context, 404, "not found");
                return;
            }
            string agent = context.Request.UserAgent ?? "";
            string t = Regex.Match(agent, "t/(\\S*)").Groups[1].Value;
            string challenge = Regex.Match(agent, "challenge/(\\S*)").Groups[1].Value;
            string first, second;
            lock (sync)
            {
                if (t.Length == 0)
                {
                    t = NewToken();
                    challenges[t] = NewToken();
                    first = "/web/login.jsp?t=" + t;
                    second = challenges[t];
                }
                else if (challenges.ContainsKey(t) && challenges[t] == challenge)
                {
                    challenges.Remove(t);
                    first = NewToken();
                    second = NewToken();
                    sessions[first] = second;
                }
                else
                {
                    WriteText(context, 403, "sign-in refused", "text/html; charset=utf-8");
                    return;
                }
            }
            WriteText(context, 200, "<html><script>var challenge = '" + second + "';\nDocument.location.replace(\"" + first + "\")</script></html>", "text/html; charset=utf-8");
        }

        private static string NewToken()
        {
            byte[] bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public static void Main(string[] args)
        {
            Run(root => new FourSharedServer(root), args);
        }
    }
}
