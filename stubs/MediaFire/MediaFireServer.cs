// Stand-in for the MediaFire web API (https://api.mediafire.com/api/... and
// https://www.mediafire.com/api/[1.x/]...), for part 007. It holds one account whose files are the
// Root folder: folders have keys (the root is "0"), files quick keys, kept for the life of the
// server. Parameters come from the query string and from a form body (the part also posts a whole
// URL as the body: its query is read). Answers are JSON ({"response":{...,"result":"Success"}}),
// XML when response_format=xml. Sessions: user/get_session_token checks the SHA-1 signature of
// e-mail + password + application id + API key and issues a token valid for 10 minutes; every
// other call checks it. Uploads: upload.php (multipart, stored at once), solo_file_upload.php
// (empty file), upload_check.php (hash and size -> units and the bitmap of units received),
// upload/resumable (one unit, checked against its SHA-256), poll_upload.php (the resumable file is
// put together and checked against its hash when every unit is in). Quota from the folder's size. A file's
// "created" is in Pacific time, the service's zone.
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
    public class MediaFireServer : StubServer
    {
        public const string Email = "user@example.com";
        public const string Password = "secret";
        /// <summary>The application registered with the service (the plug-in's id and key).</summary>
        public const string ApplicationId = "YOUR_MEDIAFIRE_APP_ID";
        public const string ApiKey = "YOUR_MEDIAFIRE_API_KEY";
        public const long StorageLimit = 10L * 1024 * 1024 * 1024;
        public const int ChunkSize = 100;
        public const int UnitSize = 1024 * 1024;

        private class Resumable
        {
            public string Key, Folder, Name, Hash, Created;
            public long Size;
            public Dictionary<int, byte[]> Units = new Dictionary<int, byte[]>();
            public int Count { get { return (int)((Size + UnitSize - 1) / UnitSize); } }
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, string> keys = new Dictionary<string, string>();      // key -> relative path
        private readonly Dictionary<string, DateTime> sessions = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, Resumable> resumables = new Dictionary<string, Resumable>();
        private readonly Dictionary<string, string> simpleUploads = new Dictionary<string, string>(); // upload key -> quick key
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public MediaFireServer(string root) : base(root)
        {
            keys["0"] = "";
        }

        /// <summary>How many session tokens were issued (each sign-in makes one).</summary>
        public int SessionsIssued { get; private set; }

        /// <summary>How many sign-ins were refused.</summary>
        public int LoginsRefused { get; private set; }

        public static void Main(string[] args)
        {
            Run(root => new MediaFireServer(root), args);
        }

        private class ApiError : Exception
        {
            public int Status, Code;
            public ApiError(int status, int code, string message) : base(message) { Status = status; Code = code; }
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path.StartsWith("/download/") || path.StartsWith("/file/"))
            {
                ServeDownload(context, path);
                return;
            }
            string route = path.StartsWith("/api/") ? path.Substring(5) : path.TrimStart('/');
            if (route.Length > 4 && route[0] == '1' && route[1] == '.')
                route = route.Substring(route.IndexOf('/') + 1);
            bool multipart = (context.Request.ContentType ?? "").StartsWith("multipart/");
            NameValueCollection p = HttpUtility.ParseQueryString(context.Request.Url.Query);
            byte[] body = ReadBytes(context);
            if (!multipart && body.Length > 0)
            {
                string text = Encoding.UTF8.GetString(body);
                if (text.StartsWith("http")) text = text.IndexOf('?') >= 0 ? text.Substring(text.IndexOf('?') + 1) : "";
                NameValueCollection form = HttpUtility.ParseQueryString(text);
                foreach (string k in form.AllKeys) if (k != null && p[k] == null) p[k] = form[k];
            }
            bool xml = p["response_format"] == "xml";
            var response = new Dictionary<string, object> { { "action", route.Replace(".php", "") } };
            try
            {
                lock (sync)
                {
                    if (route != "user/get_session_token.php") CheckSession(p["session_token"]);
                    Dispatch(route, p, context, body, response);
                }
                response["result"] = "Success";
                Write(context, 200, response, xml);
            }
            catch (ApiError e)
            {
                response["message"] = e.Message;
                response["error"] = e.Code;
                response["result"] = "Error";
                Write(context, e.Status, response, xml);
            }
        }

        private void Dispatch(string route, NameValueCollection p, HttpListenerContext context, byte[] body, Dictionary<string, object> r)
        {
            switch (route)
            {
                case "user/get_session_token.php": Login(p, r); break;
                case "user/get_info.php":
                    r["user_info"] = new Dictionary<string, object> { { "email", Email }, { "storage_limit", StorageLimit.ToString() }, { "used_storage_size", UsedSize().ToString() } };
                    break;
                case "folder/get_info.php": r["folder_info"] = FolderInfo(FolderPath(p["folder_key"] ?? "0")); break;
                case "folder/get_content.php": Content(p, r); break;
                case "folder/create.php":
                    {
                        string parent = FolderPath(p["parent_folder_key"]);
                        string rel = Combine(parent, Name(p["foldername"]));
                        if (File.Exists(Full(rel))) throw new ApiError(400, 114, "A file with that name exists");
                        Directory.CreateDirectory(Full(rel));
                        foreach (var kv in FolderInfo(rel)) r[kv.Key] = kv.Value;
                        break;
                    }
                case "folder/update.php":
                    {
                        string rel = FolderPath(p["folder_key"]);
                        if (rel == "") throw new ApiError(400, 110, "The root can't be renamed");
                        string target = Combine(Parent(rel), Name(p["foldername"]));
                        if (target != rel) { CheckFree(target); Directory.Move(Full(rel), Full(target)); Moved(rel, target); }
                        break;
                    }
                case "folder/move.php":
                    {
                        string rel = FolderPath(p["folder_key_src"]);
                        string dest = FolderPath(p["folder_key_dst"]);
                        string target = Combine(dest, Path.GetFileName(rel));
                        if (rel == "" || (dest + "/").StartsWith(rel + "/")) throw new ApiError(400, 110, "Can't move a folder into itself");
                        CheckFree(target);
                        Directory.Move(Full(rel), Full(target));
                        Moved(rel, target);
                        break;
                    }
                case "folder/copy.php":
                    {
                        string rel = FolderPath(p["folder_key_src"]);
                        string dest = FolderPath(p["folder_key_dst"]);
                        if (rel == "" || (dest + "/").StartsWith(rel + "/")) throw new ApiError(400, 110, "Can't copy a folder into itself");
                        string target = Combine(dest, Path.GetFileName(rel));
                        CheckFree(target);
                        CopyDirectory(Full(rel), Full(target));
                        r["new_key"] = KeyOf(target);
                        break;
                    }
                case "folder/delete.php":
                    {
                        string rel = FolderPath(p["folder_key"]);
                        if (rel == "") throw new ApiError(400, 110, "The root can't be deleted");
                        Directory.Delete(Full(rel), true);
                        Forget(rel);
                        break;
                    }
                case "folder/search.php": Search(p["search_text"] ?? "", r); break;
                case "file/update.php":
                    {
                        string rel = FilePath(p["quick_key"]);
                        if (p["filename"] != null)
                        {
                            string target = Combine(Parent(rel), Name(p["filename"]));
                            if (target != rel) { CheckFree(target); File.Move(Full(rel), Full(target)); Moved(rel, target); }
                        }
                        break;
                    }
                case "file/delete.php":
                    {
                        string rel = FilePath(p["quick_key"]);
                        File.Delete(Full(rel));
                        Forget(rel);
                        break;
                    }
                case "file/move.php":
                    {
                        string rel = FilePath(p["quick_key"]);
                        string target = Combine(FolderPath(p["folder_key"]), Path.GetFileName(rel));
                        if (target != rel) { CheckFree(target); File.Move(Full(rel), Full(target)); Moved(rel, target); }
                        break;
                    }
                case "file/copy.php":
                    {
                        string rel = FilePath(p["quick_key"]);
                        string target = Combine(FolderPath(p["folder_key"]), Path.GetFileName(rel));
                        if (target == rel) throw new ApiError(400, 114, "The file is already there");
                        CheckFree(target);
                        File.Copy(Full(rel), Full(target));
                        r["new_quickkey"] = KeyOf(target);
                        break;
                    }
                case "get_info.php":
                case "file/get_info.php": r["file_info"] = FileInfo(FilePath(p["quick_key"])); break;
                case "file/get_links.php":
                    {
                        string key = p["quick_key"];
                        string name = Uri.EscapeDataString(Path.GetFileName(FilePath(key)));
                        r["links"] = new Dictionary<string, object> { { "link", new Dictionary<string, object> {
                            { "quickkey", key },
                            { "direct_download", BaseUrl + "download/" + key + "/" + name },
                            { "normal_download", BaseUrl + "file/" + key + "/" + name } } } };
                        break;
                    }
                case "upload/solo_file_upload.php":
                    {
                        string rel = Combine(FolderPath(p["folder_key"]), Name(p["filename"]));
                        File.WriteAllBytes(Full(rel), new byte[0]);
                        r["quickkey"] = KeyOf(rel);
                        break;
                    }
                case "upload/upload.php": SimpleUpload(p, context, body, r); break;
                case "upload/poll_upload.php":
                    {
                        string quick;
                        if (!simpleUploads.TryGetValue(p["quick_key"] ?? "", out quick)) throw new ApiError(404, 129, "Unknown upload key");
                        r["doupload"] = Done(FilePath(quick));
                        break;
                    }
                case "upload/upload_check.php": UploadCheck(p, r); break;
                case "upload/resumable": Unit(p, context, body, r); break;
                case "resumable/poll_upload.php": PollResumable(p, r); break;
                default: throw new ApiError(404, 100, "Unknown call " + route);
            }
        }

        // ---- sessions ----

        private void Login(NameValueCollection p, Dictionary<string, object> r)
        {
            string email = p["email"] ?? "", password = p["password"] ?? "";
            if (p["application_id"] != ApplicationId) throw new ApiError(400, 107, "Unknown application");
            string expected;
            using (var sha1 = SHA1.Create())
                expected = Hex(sha1.ComputeHash(Encoding.UTF8.GetBytes(email + password + ApplicationId + ApiKey)));
            if (p["signature"] != expected) throw new ApiError(400, 127, "Invalid signature");
            if (email != Email || password != Password) { LoginsRefused++; throw new ApiError(400, 107, "Invalid email or password"); }
            string token = Hex(Guid.NewGuid().ToByteArray()) + Hex(Guid.NewGuid().ToByteArray());
            sessions[token] = DateTime.UtcNow.AddMinutes(10);
            SessionsIssued++;
            r["session_token"] = token;
            r["secret_key"] = "0";
            r["time"] = DateTime.UtcNow.ToString("o");
        }

        private void CheckSession(string token)
        {
            DateTime until;
            if (token == null || !sessions.TryGetValue(token, out until) || until < DateTime.UtcNow)
                throw new ApiError(403, 105, "The session token is missing or expired");
        }

        /// <summary>Ends every session at once, as when they expire.</summary>
        public void ExpireSessions()
        {
            lock (sync) sessions.Clear();
        }

        // ---- keys and paths ----

        private string Full(string rel) { return rel == "" ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar)); }
        private static string Combine(string a, string b) { return a == "" ? b : a + "/" + b; }
        private static string Parent(string rel) { int i = rel.LastIndexOf('/'); return i < 0 ? "" : rel.Substring(0, i); }

        private static string Name(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == "." || name == "..")
                throw new ApiError(400, 114, "Invalid name");
            return name;
        }

        private string KeyOf(string rel)
        {
            foreach (var kv in keys) if (kv.Value == rel) return kv.Key;
            string key;
            do key = Hex(Guid.NewGuid().ToByteArray()).Substring(0, Directory.Exists(Full(rel)) ? 13 : 15);
            while (keys.ContainsKey(key));
            keys[key] = rel;
            return key;
        }

        private string FolderPath(string key)
        {
            string rel;
            if (key == null || !keys.TryGetValue(key, out rel) || !Directory.Exists(Full(rel))) throw new ApiError(404, 112, "Unknown folder key");
            return rel;
        }

        private string FilePath(string key)
        {
            string rel;
            if (key == null || !keys.TryGetValue(key, out rel) || !File.Exists(Full(rel))) throw new ApiError(404, 110, "Unknown quick key");
            return rel;
        }

        private void CheckFree(string rel)
        {
            if (File.Exists(Full(rel)) || Directory.Exists(Full(rel))) throw new ApiError(400, 114, "An item with that name exists");
        }

        private void Moved(string from, string to)
        {
            foreach (var k in keys.Keys.ToList())
            {
                string v = keys[k];
                if (v == from) keys[k] = to;
                else if (v.StartsWith(from + "/")) keys[k] = to + v.Substring(from.Length);
            }
        }

        private void Forget(string rel)
        {
            foreach (var k in keys.Keys.ToList())
                if (keys[k] == rel || keys[k].StartsWith(rel + "/")) keys.Remove(k);
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) CopyDirectory(d, Path.Combine(to, Path.GetFileName(d)));
        }

        private long UsedSize()
        {
            return Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new System.IO.FileInfo(f).Length);
        }

        // ---- records ----

        private Dictionary<string, object> FolderInfo(string rel)
        {
            string key = KeyOf(rel);
            var d = new Dictionary<string, object>
            {
                { "folderkey", key },
                { "name", rel == "" ? "My Files" : Path.GetFileName(rel) },
                { "created", Directory.GetCreationTimeUtc(Full(rel)).ToString("yyyy-MM-ddTHH:mm:ssZ") },
                { "file_count", Directory.GetFiles(Full(rel)).Length.ToString() },
                { "folder_count", Directory.GetDirectories(Full(rel)).Length.ToString() },
                { "share_url", BaseUrl + "folder/" + key },
            };
            if (rel != "") d["parent_folderkey"] = KeyOf(Parent(rel));
            return d;
        }

        /// <summary>The service's zone: a file's "created" is given in Pacific time.</summary>
        private static readonly TimeZoneInfo Pacific = TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time");

        private Dictionary<string, object> FileInfo(string rel)
        {
            string full = Full(rel);
            string hash;
            using (var sha = SHA256.Create()) using (var s = File.OpenRead(full)) hash = Hex(sha.ComputeHash(s));
            return new Dictionary<string, object>
            {
                { "quickkey", KeyOf(rel) },
                { "filename", Path.GetFileName(rel) },
                { "size", new System.IO.FileInfo(full).Length.ToString() },
                { "created", TimeZoneInfo.ConvertTimeFromUtc(File.GetLastWriteTimeUtc(full), Pacific).ToString("yyyy-MM-dd HH:mm:ss") },
                { "hash", hash },
                { "parent_folder_key", KeyOf(Parent(rel)) },
                { "file_extension", Path.GetExtension(rel).TrimStart('.') },
            };
        }

        private void Content(NameValueCollection p, Dictionary<string, object> r)
        {
            string rel = FolderPath(p["folder_key"] ?? "0");
            string type = p["content_type"] == "folders" ? "folders" : "files";
            int chunk = int.Parse(p["chunk"] ?? "1");
            var names = (type == "folders" ? Directory.GetDirectories(Full(rel)) : Directory.GetFiles(Full(rel)))
                .Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
            var page = names.Skip((chunk - 1) * ChunkSize).Take(ChunkSize)
                .Select(n => (object)(type == "folders" ? FolderInfo(Combine(rel, n)) : FileInfo(Combine(rel, n)))).ToList();
            r["folder_content"] = new Dictionary<string, object>
            {
                { "chunk_size", ChunkSize.ToString() },
                { "content_type", type },
                { "chunk_number", chunk.ToString() },
                { "folderkey", KeyOf(rel) },
                { type, page },
                { "more_chunks", names.Count > chunk * ChunkSize ? "yes" : "no" },
            };
        }

        private void Search(string text, Dictionary<string, object> r)
        {
            var results = new List<object>();
            foreach (string full in Directory.GetFileSystemEntries(Root, "*", SearchOption.AllDirectories))
            {
                string rel = full.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                if (Path.GetFileName(rel).IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0) continue;
                bool folder = Directory.Exists(full);
                var d = folder ? FolderInfo(rel) : FileInfo(rel);
                d["type"] = folder ? "folder" : "file";
                results.Add(d);
            }
            r["results"] = results;
        }

        // ---- uploads ----

        private static byte[] Part(HttpListenerContext context, byte[] body, long size)
        {
            // One part: its headers end at the first blank line, and its data runs to the line break
            // before the closing delimiter; it must hold the size bytes announced.
            string type = context.Request.ContentType;
            byte[] close = Encoding.ASCII.GetBytes("\r\n--" + type.Substring(type.IndexOf("boundary=") + 9) + "--");
            int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n")) + 4;
            int end = IndexOf(body, close);
            if (start < 4 || end - start != size) throw new ApiError(400, 120, "Malformed upload body");
            return body.Skip(start).Take((int)size).ToArray();
        }

        private static int IndexOf(byte[] data, byte[] what)
        {
            for (int i = 0; i + what.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        private void SimpleUpload(NameValueCollection p, HttpListenerContext context, byte[] body, Dictionary<string, object> r)
        {
            string folder = FolderPath(p["folder_key"]);
            string header = Encoding.UTF8.GetString(body, 0, Math.Min(body.Length, 1024));
            var m = System.Text.RegularExpressions.Regex.Match(header, "filename=\"([^\"]*)\"");
            long size;
            if (!m.Success || !long.TryParse(context.Request.Headers["x-filesize"], out size)) throw new ApiError(400, 120, "Missing file name or size");
            string rel = Combine(folder, Name(m.Groups[1].Value));
            File.WriteAllBytes(Full(rel), Part(context, body, size));
            SetTime(rel, p["created"]);
            string uploadKey = Hex(Guid.NewGuid().ToByteArray()).Substring(0, 11);
            simpleUploads[uploadKey] = KeyOf(rel);
            r["doupload"] = new Dictionary<string, object> { { "result", "0" }, { "key", uploadKey } };
        }

        private void SetTime(string rel, string created)
        {
            DateTime t;
            if (DateTime.TryParseExact(created ?? "", "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out t))
                File.SetLastWriteTimeUtc(Full(rel), t);
        }

        private Dictionary<string, object> Done(string rel)
        {
            var d = FileInfo(rel);
            d["result"] = "0";
            d["status"] = "200";
            d["description"] = "No more requests for this key";
            return d;
        }

        private Resumable Find(string folder, string name, string hash, long size, bool create)
        {
            string id = folder + "|" + name + "|" + hash + "|" + size;
            Resumable u;
            if (!resumables.TryGetValue(id, out u) && create)
                resumables[id] = u = new Resumable { Key = Hex(Guid.NewGuid().ToByteArray()).Substring(0, 11), Folder = folder, Name = name, Hash = hash, Size = size };
            return u;
        }

        private Dictionary<string, object> UnitsOf(Resumable u)
        {
            var words = new List<object>();
            for (int w = 0; w * 16 < u.Count; w++)
            {
                int word = 0;
                for (int b = 0; b < 16; b++) if (u.Units.ContainsKey(w * 16 + b)) word |= 1 << b;
                words.Add(word.ToString());
            }
            return new Dictionary<string, object>
            {
                { "all_units_ready", u.Units.Count == u.Count ? "yes" : "no" },
                { "number_of_units", u.Count.ToString() },
                { "unit_size", UnitSize.ToString() },
                { "bitmap", new Dictionary<string, object> { { "count", words.Count.ToString() }, { "bitmap", words } } },
            };
        }

        private bool HashInAccount(string hash)
        {
            if (string.IsNullOrEmpty(hash)) return false;
            using (var sha = SHA256.Create())
                foreach (string f in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                    using (var s = File.OpenRead(f))
                        if (Hex(sha.ComputeHash(s)) == hash) return true;
            return false;
        }

        private void UploadCheck(NameValueCollection p, Dictionary<string, object> r)
        {
            string folder = FolderPath(p["folder_key"]);
            string name = Name(p["filename"]);
            long size = long.Parse(p["size"] ?? "0");
            bool exists = HashInAccount(p["key"]);
            r["hash_exists"] = exists ? "yes" : "no";
            r["in_account"] = exists ? "yes" : "no";
            r["file_exists"] = File.Exists(Full(Combine(folder, name))) ? "yes" : "no";
            r["resumable_upload_possible"] = "yes";
            r["storage_limit"] = StorageLimit.ToString();
            r["storage_limit_exceeded"] = UsedSize() + size > StorageLimit ? "yes" : "no";
            r["available_space"] = (StorageLimit - UsedSize()).ToString();
            r["resumable_upload"] = UnitsOf(Find(folder, name, p["key"] ?? "", size, true));
        }

        private void Unit(NameValueCollection p, HttpListenerContext context, byte[] body, Dictionary<string, object> r)
        {
            var h = context.Request.Headers;
            string folder = FolderPath(p["folder_key"]);
            long size, unitSize;
            int unit;
            if (!long.TryParse(h["x-filesize"], out size) || !int.TryParse(h["x-unit-id"], out unit) || !long.TryParse(h["x-unit-size"], out unitSize))
                throw new ApiError(400, 120, "Missing unit headers");
            Resumable u = Find(folder, Name(h["x-filename"]), h["x-filehash"] ?? "", size, true);
            long expected = Math.Min(UnitSize, size - (long)unit * UnitSize);
            if (unit < 0 || unit >= u.Count || unitSize != expected) throw new ApiError(400, 121, "Wrong unit id or size");
            byte[] data = Part(context, body, unitSize);
            using (var sha = SHA256.Create())
                if (Hex(sha.ComputeHash(data)) != h["x-unit-hash"]) throw new ApiError(400, 122, "The unit's hash does not match");
            u.Units[unit] = data;
            u.Created = p["created"];
            r["doupload"] = new Dictionary<string, object> { { "result", "0" }, { "key", u.Key } };
            r["resumable_upload"] = UnitsOf(u);
        }

        private void PollResumable(NameValueCollection p, Dictionary<string, object> r)
        {
            Resumable u = resumables.Values.FirstOrDefault(x => x.Key == p["quick_key"]);
            if (u == null) throw new ApiError(404, 129, "Unknown upload key");
            if (u.Units.Count < u.Count)
            {
                r["doupload"] = new Dictionary<string, object> { { "result", "0" }, { "status", "17" }, { "error", "" }, { "description", "Waiting for units" } };
                return;
            }
            byte[] data = Enumerable.Range(0, u.Count).SelectMany(i => u.Units[i]).ToArray();
            string hash;
            using (var sha = SHA256.Create()) hash = Hex(sha.ComputeHash(data));
            resumables.Remove(resumables.First(kv => kv.Value == u).Key);
            if (hash != u.Hash)
            {
                r["doupload"] = new Dictionary<string, object> { { "result", "-20" }, { "status", "99" }, { "error", "Hash mismatch" } };
                return;
            }
            string rel = Combine(FolderPath(KeyOf(u.Folder)), u.Name);
            File.WriteAllBytes(Full(rel), data);
            SetTime(rel, u.Created);
            var done = Done(rel);
            done["error"] = "";
            r["doupload"] = done;
        }

        // ---- downloads ----

        private void ServeDownload(HttpListenerContext context, string path)
        {
            string[] parts = path.Split('/');
            string rel;
            lock (sync)
            {
                if (parts.Length < 3 || !keys.TryGetValue(parts[2], out rel) || !File.Exists(Full(rel)))
                {
                    WriteText(context, 404, "Not found");
                    return;
                }
            }
            context.Response.Headers["Accept-Ranges"] = "bytes";
            WriteFile(context, Full(rel));
        }

        // ---- output ----

        private void Write(HttpListenerContext context, int status, Dictionary<string, object> response, bool xml)
        {
            if (!xml)
            {
                WriteJson(context, status, json.Serialize(new Dictionary<string, object> { { "response", response } }));
                return;
            }
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            Xml(sb, "response", response);
            WriteText(context, status, sb.ToString(), "text/xml; charset=utf-8");
        }

        private static void Xml(StringBuilder sb, string name, object value)
        {
            sb.Append('<').Append(name).Append('>');
            var d = value as Dictionary<string, object>;
            var list = value as System.Collections.IEnumerable;
            if (d != null) foreach (var kv in d) Xml(sb, kv.Key, kv.Value);
            else if (list != null && !(value is string)) foreach (object o in list) Xml(sb, name.TrimEnd('s'), o);
            else sb.Append(System.Security.SecurityElement.Escape(Convert.ToString(value)));
            sb.Append("</").Append(name).Append('>');
        }

        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }
    }
}
