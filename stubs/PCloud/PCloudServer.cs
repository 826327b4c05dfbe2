// Stand-in for the pCloud method API (https://api.pcloud.com/<method>?auth=TOKEN&...), for part 006.
// Replies are JSON with "result" (0 = done, otherwise an error code with "error"), as the part
// reads them. The account's files are the Root folder (the top folder has the id 0); its trash is
// Root/.trash: each deleted item sits in .trash/<id>/ beside .trash/<id>.parent, which names the
// folder it came from. Methods: listdeleted (the trash), undeletefile (fileid or folderid: back to
// where it was), deletefilepermanently (fileid or folderid; fileid=0 empties the trash). Every
// call wants an auth token issued here, by IssueToken or by the sign-in
// userinfo?getauth=1&username=U&password=P of the one account (Email, Password), which the part
// itself doesn't call (it signs in with a kept token) but a start script can. The folder, file and upload calls of the part go through
// hidden strings and never reach a server, so they have no methods here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class PCloudServer : StubServer
    {
        public const string Email = "user@example.com";
        public const string Password = "secret";

        private readonly object sync = new object();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly List<string> folderIds = new List<string> { "" };   // index = folder id, value = path under Root
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private long nextTrashId = 1;

        public PCloudServer(string root) : base(root)
        {
            Directory.CreateDirectory(TrashPath);
        }

        public string TrashPath { get { return Path.Combine(Root, ".trash"); } }

        /// <summary>The ServiceRedirects value that sends the part's host here.</summary>
        public string Redirects { get { return "https://api.pcloud.com/=" + BaseUrl; } }

        /// <summary>Issues an auth token, as the service's sign-in does.</summary>
        public string IssueToken()
        {
            string token = NewToken();
            lock (sync) tokens.Add(token);
            return token;
        }

        /// <summary>Moves a file or folder (path under Root) into the trash, as a delete does; returns its id there.</summary>
        public string MoveToTrash(string path)
        {
            lock (sync)
            {
                string source = Path.Combine(Root, path), id = (nextTrashId++).ToString();
                string parent = Path.GetDirectoryName(path.TrimEnd('/'));
                Directory.CreateDirectory(Path.Combine(TrashPath, id));
                string target = Path.Combine(TrashPath, id, Path.GetFileName(source));
                if (Directory.Exists(source)) Directory.Move(source, target); else File.Move(source, target);
                File.WriteAllText(Path.Combine(TrashPath, id + ".parent"), parent);
                return id;
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string method = context.Request.Url.AbsolutePath.Trim('/');
            lock (sync)
            {
                if (method == "userinfo" && query["getauth"] == "1")
                {
                    if (query["username"] == Email && query["password"] == Password)
                        Reply(context, 0, null, new Dictionary<string, object> { { "auth", IssueToken() } });
                    else
                        Reply(context, 2000, "Log in failed.", null);
                }
                else if (!tokens.Contains(query["auth"] ?? ""))
                {
                    Reply(context, 2000, "Log in failed.", null);
                }
                else if (method == "listdeleted")
                {
                    var contents = Directory.GetDirectories(TrashPath).Select(d => Entry(Path.GetFileName(d))).ToList();
                    Reply(context, 0, null, new Dictionary<string, object> { { "metadata", new Dictionary<string, object> { { "name", "Trash" }, { "contents", contents } } } });
                }
                else if (method == "deletefilepermanently" && query["fileid"] == "0")
                {
                    foreach (string id in Directory.GetDirectories(TrashPath).Select(Path.GetFileName).ToList()) Purge(id);
                    Reply(context, 0, null, null);
                }
                else if ((method == "deletefilepermanently" || method == "undeletefile") && TrashItem(query["fileid"] ?? query["folderid"]) != null)
                {
                    string id = query["fileid"] ?? query["folderid"];
                    if (method == "undeletefile")
                    {
                        string item = TrashItem(id), parent = Path.Combine(Root, File.ReadAllText(Path.Combine(TrashPath, id + ".parent")));
                        Directory.CreateDirectory(parent);
                        string target = Path.Combine(parent, Path.GetFileName(item));
                        if (Directory.Exists(item)) Directory.Move(item, target); else File.Move(item, target);
                    }
                    Purge(id);
                    Reply(context, 0, null, null);
                }
                else if (method == "deletefilepermanently" || method == "undeletefile")
                {
                    Reply(context, 2009, "File not found.", null);
                }
                else
                {
                    Reply(context, 2001, "Unknown method.", null);
                }
            }
        }

        /// <summary>The file or folder kept under .trash/id, or null.</summary>
        private string TrashItem(string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(new[] { '/', '\\', '.' }) >= 0 || !Directory.Exists(Path.Combine(TrashPath, id))) return null;
            return Directory.GetFileSystemEntries(Path.Combine(TrashPath, id)).FirstOrDefault();
        }

        private void Purge(string id)
        {
            Directory.Delete(Path.Combine(TrashPath, id), true);
            File.Delete(Path.Combine(TrashPath, id + ".parent"));
        }

        private Dictionary<string, object> Entry(string id)
        {
            string item = TrashItem(id);
            bool folder = Directory.Exists(item);
            var entry = new Dictionary<string, object> {
                { "name", Path.GetFileName(item) }, { "isfolder", folder }, { folder ? "folderid" : "fileid", long.Parse(id) },
                { "oldparentfolderid", FolderId(File.ReadAllText(Path.Combine(TrashPath, id + ".parent"))) },
                { "created", File.GetCreationTimeUtc(item).ToString("r") }, { "modified", File.GetLastWriteTimeUtc(item).ToString("r") } };
            if (!folder) entry["size"] = new FileInfo(item).Length;
            return entry;
        }

        private long FolderId(string path)
        {
            int index = folderIds.IndexOf(path);
            if (index < 0) { folderIds.Add(path); index = folderIds.Count - 1; }
            return index;
        }

        private void Reply(HttpListenerContext context, int result, string error, Dictionary<string, object> fields)
        {
            var reply = new Dictionary<string, object> { { "result", result } };
            if (error != null) reply["error"] = error;
            if (fields != null) foreach (var field in fields) reply[field.Key] = field.Value;
            WriteJson(context, 200, json.Serialize(reply));
        }

        private static string NewToken()
        {
            byte[] bytes = new byte[20];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public static void Main(string[] args)
        {
            Run(root => new PCloudServer(root), args);
        }
    }
}
