// Stand-in for the pCloud method API (https://api.pcloud.com/<method>?auth=TOKEN&...), for part 006.
// Replies are JSON with "result" (0 = done, otherwise an error code with "error"), written as the
// service writes them ("result": 0, which the part's delete checks look for in the raw text). The
// account's files are the Root folder (the top folder has the id 0, the name "/"); folders and
// files get numeric ids (folderid, fileid) that follow them through renames and moves. Methods:
// listfolder, createfolder, renamefolder (toname or tofolderid), deletefolderrecursive,
// renamefile, deletefile, copyfile, uploadfile (POST, the raw body is the file), getfilelink
// (hosts + path of a download link on the content host c1.pcloud.com, served here with ranges),
// checksumfile, getfilepublink/getfolderpublink (a link served here), getthumb (an image file's
// own bytes). Its trash is Root/.trash: each deleted item sits in .trash/<id>/ beside
// .trash/<id>.parent, which names the folder it came from. Trash methods: listdeleted,
// undeletefile (fileid or folderid: back to where it was), deletefilepermanently (fileid or
// folderid; fileid=0 empties the trash). Every API call wants an auth token issued here, by
// IssueToken or by the sign-in userinfo?getauth=1&username=U&password=P of the one account
// (Email, Password), which the part's add-account calls. userinfo with a token gives the account's
// quota (QuotaBytes) and usedquota (the size of the files in the folder, the trash's too).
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
        public const long QuotaBytes = 10L * 1024 * 1024 * 1024;

        private readonly object sync = new object();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly List<string> folderIds = new List<string> { "" };   // index = folder id, value = path under Root
        private readonly List<string> fileIds = new List<string> { null };   // index = file id, value = path under Root
        private readonly Dictionary<string, string> links = new Dictionary<string, string>();   // download or public link code -> path
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private long nextTrashId = 1;

        public PCloudServer(string root) : base(root)
        {
            Directory.CreateDirectory(TrashPath);
        }

        public string TrashPath { get { return Path.Combine(Root, ".trash"); } }

        /// <summary>The ServiceRedirects value that sends the part's host here.</summary>
        public string Redirects { get { return "https://api.pcloud.com/=" + BaseUrl + ";https://" + ContentHost + "/=" + BaseUrl; } }

        /// <summary>The host of the download links.</summary>
        public const string ContentHost = "c1.pcloud.com";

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
                string[] segments = method.Split('/');
                if (segments.Length == 2 && links.ContainsKey(segments[0]) && File.Exists(Path.Combine(Root, links[segments[0]])))
                {
                    WriteFile(context, Path.Combine(Root, links[segments[0]]));
                }
                else if (method == "publink/show" && links.ContainsKey(query["code"] ?? ""))
                {
                    string shared = Path.Combine(Root, links[query["code"]]);
                    if (File.Exists(shared)) WriteFile(context, shared);
                    else WriteText(context, 200, string.Join("\n", Directory.GetFileSystemEntries(shared).Select(Path.GetFileName)));
                }
                else if (method == "userinfo" && query["getauth"] == "1")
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
                else if (ItemCall(context, method, query))
                {
                }
                else if (method == "userinfo")
                {
                    long used = new DirectoryInfo(Root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                    Reply(context, 0, null, new Dictionary<string, object> { { "email", Email }, { "quota", QuotaBytes }, { "usedquota", used } });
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

        /// <summary>Answers the folder and file methods; false for any other method.</summary>
        private bool ItemCall(HttpListenerContext context, string method, System.Collections.Specialized.NameValueCollection query)
        {
            string folder = ItemPath(folderIds, query["folderid"], true), file = ItemPath(fileIds, query["fileid"], false);
            string target = ItemPath(folderIds, query["tofolderid"], true);
            switch (method)
            {
                case "listfolder":
                case "createfolder":
                case "renamefolder":
                case "deletefolderrecursive":
                case "getfolderpublink":
                case "uploadfile":
                    if (folder == null) { Reply(context, 2005, "Directory does not exist.", null); return true; }
                    break;
                case "renamefile":
                case "deletefile":
                case "copyfile":
                case "getfilelink":
                case "checksumfile":
                case "getfilepublink":
                case "getthumb":
                    if (file == null) { Reply(context, 2009, "File not found.", null); return true; }
                    break;
                default:
                    return false;
            }
            if ((method == "renamefolder" || method == "renamefile" || method == "copyfile") && query["tofolderid"] != null && target == null)
            {
                Reply(context, 2005, "Directory does not exist.", null);
                return true;
            }
            switch (method)
            {
                case "listfolder":
                    Reply(context, 0, null, Metadata(FolderMeta(folder, true)));
                    break;
                case "createfolder":
                    string created = Join(folder, query["name"]);
                    if (Exists(created)) { Reply(context, 2004, "File or folder alredy exists.", null); break; }
                    Directory.CreateDirectory(Path.Combine(Root, created));
                    Reply(context, 0, null, Metadata(FolderMeta(created, false)));
                    break;
                case "renamefolder":
                case "renamefile":
                    string from = folder ?? file;
                    string to = Join(query["tofolderid"] != null ? target : Parent(from), query["toname"] ?? Path.GetFileName(from));
                    if (folder != null && (to + "/").StartsWith(from + "/") || Exists(to)) { Reply(context, 2004, "File or folder alredy exists.", null); break; }
                    if (folder != null) Directory.Move(Path.Combine(Root, from), Path.Combine(Root, to)); else File.Move(Path.Combine(Root, from), Path.Combine(Root, to));
                    Renamed(folderIds, from, to);
                    Renamed(fileIds, from, to);
                    Reply(context, 0, null, Metadata(folder != null ? FolderMeta(to, false) : FileMeta(to)));
                    break;
                case "deletefolderrecursive":
                case "deletefile":
                    if (folder == "") { Reply(context, 2003, "Access denied.", null); break; }
                    string gone = folder ?? file;
                    bool isFolder = folder != null;
                    int files = isFolder ? Directory.GetFiles(Path.Combine(Root, gone), "*", SearchOption.AllDirectories).Length : 1;
                    int folders = isFolder ? Directory.GetDirectories(Path.Combine(Root, gone), "*", SearchOption.AllDirectories).Length + 1 : 0;
                    var meta = isFolder ? null : FileMeta(gone);
                    MoveToTrash(gone);
                    Reply(context, 0, null, isFolder ? new Dictionary<string, object> { { "deletedfiles", files }, { "deletedfolders", folders } } : Metadata(meta));
                    break;
                case "copyfile":
                    string copy = Join(target ?? Parent(file), query["toname"] ?? Path.GetFileName(file));
                    File.Copy(Path.Combine(Root, file), Path.Combine(Root, copy), true);
                    Reply(context, 0, null, Metadata(FileMeta(copy)));
                    break;
                case "uploadfile":
                    string uploaded = Join(folder, query["filename"]);
                    File.WriteAllBytes(Path.Combine(Root, uploaded), ReadBytes(context));
                    Reply(context, 0, null, new Dictionary<string, object> { { "metadata", new List<object> { FileMeta(uploaded) } }, { "fileids", new List<object> { FileMeta(uploaded)["fileid"] } } });
                    break;
                case "getfilelink":
                    Reply(context, 0, null, new Dictionary<string, object> { { "path", "/" + Link(file) + "/" + Uri.EscapeDataString(Path.GetFileName(file)) }, { "hosts", new List<object> { ContentHost } } });
                    break;
                case "checksumfile":
                    byte[] data = File.ReadAllBytes(Path.Combine(Root, file));
                    using (var sha1 = SHA1.Create())
                    using (var md5 = MD5.Create())
                        Reply(context, 0, null, new Dictionary<string, object> { { "sha1", Hex(sha1.ComputeHash(data)) }, { "md5", Hex(md5.ComputeHash(data)) }, { "metadata", FileMeta(file) } });
                    break;
                case "getfilepublink":
                case "getfolderpublink":
                    Reply(context, 0, null, new Dictionary<string, object> { { "link", BaseUrl + "publink/show?code=" + Link(folder ?? file) } });
                    break;
                case "getthumb":
                    WriteFile(context, Path.Combine(Root, file));
                    break;
            }
            return true;
        }

        /// <summary>The path under Root of the folder or file with that id, or null.</summary>
        private string ItemPath(List<string> ids, string id, bool folder)
        {
            long index;
            if (!long.TryParse(id, out index) || index < 0 || index >= ids.Count || ids[(int)index] == null) return null;
            string path = ids[(int)index], full = Path.Combine(Root, path);
            return (folder ? Directory.Exists(full) : File.Exists(full)) ? path : null;
        }

        private bool Exists(string path)
        {
            return File.Exists(Path.Combine(Root, path)) || Directory.Exists(Path.Combine(Root, path));
        }

        private static string Join(string folder, string name)
        {
            return folder == "" ? name : folder + "/" + name;
        }

        private static string Parent(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? "" : path.Substring(0, slash);
        }

        /// <summary>The ids of a renamed or moved item (and of all below it) follow it.</summary>
        private static void Renamed(List<string> ids, string from, string to)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                if (ids[i] == null) continue;
                if (ids[i] == from) ids[i] = to;
                else if (ids[i].StartsWith(from + "/")) ids[i] = to + ids[i].Substring(from.Length);
            }
        }

        private string Link(string path)
        {
            string code = NewToken().Substring(0, 16);
            links[code] = path;
            return code;
        }

        private static Dictionary<string, object> Metadata(Dictionary<string, object> meta)
        {
            return new Dictionary<string, object> { { "metadata", meta } };
        }

        private Dictionary<string, object> FolderMeta(string path, bool contents)
        {
            string full = Path.Combine(Root, path);
            var meta = new Dictionary<string, object> {
                { "name", path == "" ? "/" : Path.GetFileName(path) }, { "isfolder", true }, { "folderid", FolderId(path) },
                { "created", Directory.GetCreationTimeUtc(full).ToString("r") }, { "modified", Directory.GetLastWriteTimeUtc(full).ToString("r") } };
            if (path != "") meta["parentfolderid"] = FolderId(Parent(path));
            if (contents)
            {
                var list = new List<object>();
                foreach (string dir in Directory.GetDirectories(full).OrderBy(d => d))
                    if (path != "" || Path.GetFileName(dir) != ".trash") list.Add(FolderMeta(Join(path, Path.GetFileName(dir)), false));
                foreach (string f in Directory.GetFiles(full).OrderBy(f => f))
                    list.Add(FileMeta(Join(path, Path.GetFileName(f))));
                meta["contents"] = list;
            }
            return meta;
        }

        private Dictionary<string, object> FileMeta(string path)
        {
            var info = new FileInfo(Path.Combine(Root, path));
            int index = fileIds.IndexOf(path);
            if (index < 0) { fileIds.Add(path); index = fileIds.Count - 1; }
            return new Dictionary<string, object> {
                { "name", info.Name }, { "isfolder", false }, { "fileid", index }, { "parentfolderid", FolderId(Parent(path)) }, { "size", info.Length },
                { "created", info.CreationTimeUtc.ToString("r") }, { "modified", info.LastWriteTimeUtc.ToString("r") } };
        }

        private static string Hex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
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
            var reply = new Dictionary<string, object>();
            if (error != null) reply["error"] = error;
            if (fields != null) foreach (var field in fields) reply[field.Key] = field.Value;
            string rest = json.Serialize(reply).Substring(1);
            WriteJson(context, 200, "{\"result\": " + result + (rest == "}" ? "" : ", ") + rest);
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
