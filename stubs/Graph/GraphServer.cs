// Stand-in for the Microsoft Graph drive API (graph.microsoft.com, v1.0 and beta) and its Azure AD
// sign-in service (login.microsoftonline.com), for parts 012 (OneDrive for Business / SharePoint)
// and 018 (OneDrive). Not the real service: it does the real work on its Root folder, one
// sub-folder per drive ("personal" is the user's own drive, every other one a library of the one
// site), issues authorization codes, access and refresh tokens and refuses requests without a valid
// access token. Links it hands out (upload sessions, downloads, copy monitors, share links) point at itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class GraphServer : StubServer
    {
        public const string PersonalDrive = "personal";
        public const long DriveTotal = 10L * 1024 * 1024 * 1024;

        /// <summary>Lifetime of the access tokens it issues.</summary>
        public TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        private readonly object sync = new object();
        private readonly Dictionary<string, string> idToPath = new Dictionary<string, string>();
        private readonly Dictionary<string, string> pathToId = new Dictionary<string, string>();
        private readonly Dictionary<string, DateTime> created = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly HashSet<string> codes = new HashSet<string>();
        private readonly Dictionary<string, List<Dictionary<string, object>>> permissions = new Dictionary<string, List<Dictionary<string, object>>>();
        private readonly Dictionary<string, Dictionary<string, object>> sessions = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, Dictionary<string, object>> monitors = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, string> links = new Dictionary<string, string>();
        private int counter;
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public GraphServer(string root) : base(root)
        {
            Directory.CreateDirectory(Path.Combine(Root, PersonalDrive));
        }

        public static void Main(string[] args)
        {
            Run(root => new GraphServer(root), args);
        }

        /// <summary>The folder on disk of a drive.</summary>
        public string DrivePath(string drive) { return Path.Combine(Root, drive); }

        private string Full(string rel) { return Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar)); }

        private string Meta(string kind, string id) { return Path.Combine(Root, ".stub", kind, id); }

        private string IdOf(string rel)
        {
            lock (sync)
            {
                if (rel.IndexOf('/') < 0) return "root";
                string id;
                if (!pathToId.TryGetValue(rel, out id))
                {
                    id = "ITEM" + (++counter).ToString("D6");
                    pathToId[rel] = id;
                    idToPath[id] = rel;
                }
                return id;
            }
        }

        private void Forget(string rel, string newRel)
        {
            lock (sync)
            {
                foreach (var pair in pathToId.Where(p => p.Key == rel || p.Key.StartsWith(rel + "/")).ToList())
                {
                    pathToId.Remove(pair.Key);
                    if (newRel == null) { idToPath.Remove(pair.Value); continue; }
                    string moved = newRel + pair.Key.Substring(rel.Length);
                    pathToId[moved] = pair.Value;
                    idToPath[pair.Value] = moved;
                }
            }
        }

        // ---------------------------------------------------------------- tokens

        private Dictionary<string, object> IssueTokens()
        {
            string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
            DateTime expiry = DateTime.UtcNow + TokenLifetime;
            lock (sync) { accessTokens[access] = expiry; refreshTokens.Add(refresh); }
            long expiresOn = (long)(expiry - new DateTime(1970, 1, 1)).TotalSeconds;
            return new Dictionary<string, object>
            {
                { "token_type", "Bearer" }, { "access_token", access }, { "refresh_token", refresh },
                { "expires_in", ((int)TokenLifetime.TotalSeconds).ToString() }, { "expires_on", expiresOn.ToString() },
                { "scope", "Files.ReadWrite.All Sites.Read.All" }
            };
        }

        private bool Authorized(HttpListenerContext c)
        {
            string h = c.Request.Headers["Authorization"] ?? "";
            if (!h.StartsWith("Bearer ")) return false;
            DateTime expiry;
            lock (sync) return accessTokens.TryGetValue(h.Substring(7), out expiry) && expiry > DateTime.UtcNow;
        }

        private void Token(HttpListenerContext c)
        {
            var form = Form(c);
            bool ok;
            lock (sync)
            {
                if (form["grant_type"] == "authorization_code") ok = codes.Remove(form["code"] ?? "");
                else if (form["grant_type"] == "refresh_token") ok = refreshTokens.Remove(form["refresh_token"] ?? "");
                else ok = false;
            }
            if (!ok)
            {
                WriteJson(c, 400, Json.Serialize(new Dictionary<string, object> { { "error", "invalid_grant" }, { "error_description", "The provided grant is invalid or expired." } }));
                return;
            }
            WriteJson(c, 200, Json.Serialize(IssueTokens()));
        }

        private void Authorize(HttpListenerContext c)
        {
            string code = Guid.NewGuid().ToString("N");
            lock (sync) codes.Add(code);
            string redirect = c.Request.QueryString["redirect_uri"];
            c.Response.Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code + (c.Request.QueryString["state"] != null ? "&state=" + HttpUtility.UrlEncode(c.Request.QueryString["state"]) : ""));
            c.Response.StatusCode = 302;
        }

        // ---------------------------------------------------------------- JSON of items

        private static string Time(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); }

        private Dictionary<string, object> Item(string rel)
        {
            string full = Full(rel);
            bool isDir = Directory.Exists(full);
            if (!isDir && !File.Exists(full)) throw new FileNotFoundException(rel);
            string drive = rel.Split('/')[0];
            string id = IdOf(rel);
            DateTime modified = isDir ? Directory.GetLastWriteTimeUtc(full) : File.GetLastWriteTimeUtc(full);
            DateTime made;
            lock (sync) if (!created.TryGetValue(id + "|" + drive, out made)) made = modified;
            var d = new Dictionary<string, object>
            {
                { "id", id }, { "name", rel.IndexOf('/') < 0 ? "root" : Path.GetFileName(full) },
                { "size", isDir ? FolderSize(full) : new FileInfo(full).Length },
                { "createdDateTime", Time(made) }, { "lastModifiedDateTime", Time(modified) },
                { "webUrl", BaseUrl + "web/" + rel },
                { "fileSystemInfo", new Dictionary<string, object> { { "createdDateTime", Time(made) }, { "lastModifiedDateTime", Time(modified) } } },
            };
            if (rel.IndexOf('/') < 0)
            {
                d["root"] = new Dictionary<string, object>();
                d["parentReference"] = new Dictionary<string, object> { { "driveId", drive } };
            }
            else
            {
                string parent = rel.Substring(0, rel.LastIndexOf('/'));
                d["parentReference"] = new Dictionary<string, object> { { "driveId", drive }, { "id", IdOf(parent) }, { "path", "/drive/root:" + parent.Substring(drive.Length) } };
            }
            if (isDir) d["folder"] = new Dictionary<string, object> { { "childCount", Directory.GetFileSystemEntries(full).Length } };
            else d["file"] = new Dictionary<string, object> { { "mimeType", "application/octet-stream" } };
            return d;
        }

        private static long FolderSize(string dir)
        {
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
        }

        private Dictionary<string, object> Drive(string drive)
        {
            long used = FolderSize(DrivePath(drive));
            return new Dictionary<string, object>
            {
                { "id", drive }, { "name", drive == PersonalDrive ? "OneDrive" : drive }, { "driveType", drive == PersonalDrive ? "business" : "documentLibrary" },
                { "owner", new Dictionary<string, object> { { "user", User() } } },
                { "quota", new Dictionary<string, object> { { "total", DriveTotal }, { "used", used }, { "remaining", DriveTotal - used }, { "deleted", 0 }, { "state", "normal" } } }
            };
        }

        private static Dictionary<string, object> User()
        {
            return new Dictionary<string, object> { { "id", "user-1" }, { "displayName", "Stub User" }, { "email", "user@stub.example" } };
        }

        private void WriteObject(HttpListenerContext c, int status, object o) { WriteJson(c, status, Json.Serialize(o)); }

        private void Error(HttpListenerContext c, int status, string code, string message)
        {
            WriteObject(c, status, new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", code }, { "message", message } } } });
        }

        // ---------------------------------------------------------------- routing

        protected override void Handle(HttpListenerContext c)
        {
            string[] segs = c.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string method = c.Request.HttpMethod;
            if (segs.Length >= 3 && segs[0] == "common" && segs[1] == "oauth2")
            {
                string last = segs[segs.Length - 1];
                if (last == "token" && method == "POST") { Token(c); return; }
                if (last == "authorize") { Authorize(c); return; }
            }
            if (segs.Length >= 2 && segs[0] == "upload") { Upload(c, segs[1]); return; }
            if (segs.Length >= 2 && segs[0] == "download") { Download(c, segs[1]); return; }
            if (segs.Length >= 2 && segs[0] == "monitor") { lock (sync) WriteObject(c, 202, monitors[segs[1]]); return; }
            if (segs.Length >= 2 && segs[0] == "s") { string rel; lock (sync) links.TryGetValue(segs[1], out rel); if (rel == null) Error(c, 404, "itemNotFound", "No such link"); else WriteFile(c, Full(rel)); return; }
            if (segs.Length >= 2 && segs[0] == "thumb") { Thumbnail(c, segs[1]); return; }
            if (segs.Length == 0 || (segs[0] != "v1.0" && segs[0] != "beta")) { Error(c, 404, "itemNotFound", "Unknown route"); return; }
            if (!Authorized(c)) { Error(c, 401, "InvalidAuthenticationToken", "Access token is empty, invalid or expired."); return; }
            try { Graph(c, segs.Skip(1).ToList(), method); }
            catch (FileNotFoundException) { Error(c, 404, "itemNotFound", "The resource could not be found."); }
            catch (DirectoryNotFoundException) { Error(c, 404, "itemNotFound", "The resource could not be found."); }
            catch (KeyNotFoundException) { Error(c, 404, "itemNotFound", "The resource could not be found."); }
        }

        private void Graph(HttpListenerContext c, List<string> s, string method)
        {
            string path = string.Join("/", s);
            if (path == "me") { WriteObject(c, 200, new Dictionary<string, object> { { "id", "user-1" }, { "displayName", "Stub User" }, { "userPrincipalName", "user@stub.example" }, { "mail", "user@stub.example" } }); return; }
            if (path == "me/organization") { WriteObject(c, 200, new Dictionary<string, object> { { "value", new[] { new Dictionary<string, object> { { "id", "tenant-1" }, { "displayName", "Stub" }, { "verifiedDomains", new[] { new Dictionary<string, object> { { "name", "stub.example" } } } } } } } }); return; }
            if (path == "sites/root") { WriteObject(c, 200, Site()); return; }
            if (path == "sites") { WriteObject(c, 200, new Dictionary<string, object> { { "value", new[] { Site() } } }); return; }
            if (s.Count == 3 && s[0] == "sites" && s[2] == "drives")
            {
                var drives = Directory.GetDirectories(Root).Select(Path.GetFileName).Where(n => n != PersonalDrive && !n.StartsWith(".")).OrderBy(n => n).Select(Drive).ToArray();
                WriteObject(c, 200, new Dictionary<string, object> { { "value", drives } });
                return;
            }
            if (path == "me/drive" || path == "me/drive/") { WriteObject(c, 200, Drive(PersonalDrive)); return; }
            if (s.Count == 2 && s[0] == "drives") { WriteObject(c, 200, Drive(s[1])); return; }
            if (path == "me/drive/sharedWithMe" || path == "me/drive/view.sharedWithMe") { WriteObject(c, 200, new Dictionary<string, object> { { "value", new object[0] } }); return; }

            // An item: me/drive/(root|items/{id}) or drives/{d}/(root|items/{id}), then maybe ":/name:" and an action.
            int i;
            string drive;
            if (s.Count >= 2 && s[0] == "me" && s[1] == "drive") { drive = PersonalDrive; i = 2; }
            else if (s.Count >= 2 && s[0] == "drives") { drive = s[1]; i = 2; }
            else { Error(c, 404, "itemNotFound", "Unknown route"); return; }
            if (!Directory.Exists(DrivePath(drive))) { Error(c, 404, "itemNotFound", "No such drive"); return; }
            string rel;
            string idSeg;
            if (i < s.Count && s[i].TrimEnd(':') == "root") { idSeg = s[i]; rel = drive; i++; }
            else if (i + 1 < s.Count && s[i] == "items") { idSeg = s[i + 1]; rel = ById(drive, idSeg.TrimEnd(':')); i += 2; }
            else { Error(c, 404, "itemNotFound", "Unknown route"); return; }
            if (idSeg.EndsWith(":"))
            {
                // Path addressing: items/{id}:/a/b:/action
                while (i < s.Count)
                {
                    string part = s[i++];
                    rel += "/" + part.TrimEnd(':');
                    if (part.EndsWith(":")) break;
                }
            }
            string action = string.Join("/", s.Skip(i));
            Item(c, method, drive, rel, action);
        }

        private Dictionary<string, object> Site()
        {
            return new Dictionary<string, object> { { "id", "site-1" }, { "name", "Team" }, { "displayName", "Team" }, { "webUrl", BaseUrl + "web/site-1" } };
        }

        private string ById(string drive, string id)
        {
            if (id == "root") return drive;
            lock (sync)
            {
                string rel;
                if (!idToPath.TryGetValue(id, out rel) || !rel.StartsWith(drive + "/")) throw new KeyNotFoundException(id);
                return rel;
            }
        }

        private string Parent(string drive, Dictionary<string, object> body, string current)
        {
            if (!body.ContainsKey("parentReference")) return current;
            var p = (Dictionary<string, object>)body["parentReference"];
            if (p.ContainsKey("driveId") && p["driveId"] as string != drive) throw new InvalidOperationException("Moving between drives is not supported.");
            return ById(drive, (string)p["id"]);
        }

        private string FreeName(string dirRel, string name)
        {
            string ext = Path.GetExtension(name), stem = Path.GetFileNameWithoutExtension(name);
            string candidate = name;
            for (int n = 1; File.Exists(Full(dirRel + "/" + candidate)) || Directory.Exists(Full(dirRel + "/" + candidate)); n++)
                candidate = stem + " " + n + ext;
            return candidate;
        }

        private static bool Exists(string full) { return File.Exists(full) || Directory.Exists(full); }

        private void Item(HttpListenerContext c, string method, string drive, string rel, string action)
        {
            string full = Full(rel);
            var q = c.Request.QueryString;
            if (method == "GET" && action == "")
            {
                WriteObject(c, 200, Item(rel));
                return;
            }
            if (method == "GET" && action == "children")
            {
                var entries = Directory.GetFileSystemEntries(full).Select(Path.GetFileName).Where(n => !n.StartsWith(".")).OrderBy(n => n, StringComparer.Ordinal).ToList();
                int top = q["$top"] != null ? int.Parse(q["$top"]) : 200;
                int skip = q["$skiptoken"] != null ? int.Parse(q["$skiptoken"]) : 0;
                var page = entries.Skip(skip).Take(top).Select(n => WithThumbnails(Item(rel + "/" + n), q["$expand"] == "thumbnails")).ToArray();
                var result = new Dictionary<string, object> { { "value", page } };
                if (skip + top < entries.Count)
                    result["@odata.nextLink"] = BaseUrl + c.Request.Url.AbsolutePath.TrimStart('/') + "?$top=" + top + "&$skiptoken=" + (skip + top) + (q["$expand"] != null ? "&$expand=" + q["$expand"] : "");
                WriteObject(c, 200, result);
                return;
            }
            if (method == "GET" && action.StartsWith("search(q="))
            {
                string text = action.Substring(10, action.Length - 12).Replace("''", "'").ToLowerInvariant();
                var hits = Directory.GetFileSystemEntries(full, "*", SearchOption.AllDirectories)
                    .Select(f => rel + f.Substring(full.Length).Replace(Path.DirectorySeparatorChar, '/'))
                    .Where(r => !r.Contains("/.") && Path.GetFileName(r).ToLowerInvariant().Contains(text)).Select(Item).ToArray();
                WriteObject(c, 200, new Dictionary<string, object> { { "value", hits } });
                return;
            }
            var body = method == "GET" || method == "DELETE" ? new Dictionary<string, object>() : ReadJson(c);
            if (method == "PATCH" && action == "")
            {
                string name = body.ContainsKey("name") ? (string)body["name"] : Path.GetFileName(full);
                string dir = Parent(drive, body, rel.Substring(0, rel.LastIndexOf('/')));
                if (Exists(Full(dir + "/" + name)) && dir + "/" + name != rel)
                {
                    if ((body.ContainsKey("@microsoft.graph.conflictBehavior") ? body["@microsoft.graph.conflictBehavior"] : null) as string != "rename") { Error(c, 409, "nameAlreadyExists", "The specified item name already exists."); return; }
                    name = FreeName(dir, name);
                }
                string target = dir + "/" + name;
                if (target != rel)
                {
                    if (target.StartsWith(rel + "/")) { Error(c, 400, "invalidRequest", "Cannot move a folder into itself."); return; }
                    if (Directory.Exists(full)) Directory.Move(full, Full(target)); else File.Move(full, Full(target));
                    Forget(rel, target);
                    rel = target;
                }
                if (body.ContainsKey("fileSystemInfo"))
                {
                    var fsi = ((Dictionary<string, object>)body["fileSystemInfo"]).ToDictionary(p => p.Key.ToLowerInvariant(), p => p.Value);
                    if (fsi.ContainsKey("lastmodifieddatetime")) File.SetLastWriteTimeUtc(Full(rel), DateTime.Parse((string)fsi["lastmodifieddatetime"], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal));
                    if (fsi.ContainsKey("createddatetime")) lock (sync) created[IdOf(rel) + "|" + drive] = DateTime.Parse((string)fsi["createddatetime"], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
                }
                WriteObject(c, 200, Item(rel));
                return;
            }
            if (method == "POST" && action == "children")
            {
                string name = (string)body["name"];
                if (Exists(Full(rel + "/" + name)))
                {
                    if ((body.ContainsKey("@microsoft.graph.conflictBehavior") ? body["@microsoft.graph.conflictBehavior"] : null) as string != "rename") { Error(c, 409, "nameAlreadyExists", "The specified item name already exists."); return; }
                    name = FreeName(rel, name);
                }
                Directory.CreateDirectory(Full(rel + "/" + name));
                WriteObject(c, 201, Item(rel + "/" + name));
                return;
            }
            if (method == "DELETE" && action == "")
            {
                if (rel.IndexOf('/') < 0) { Error(c, 403, "accessDenied", "The root can't be deleted."); return; }
                if (Directory.Exists(full)) Directory.Delete(full, true); else if (File.Exists(full)) File.Delete(full); else throw new FileNotFoundException(rel);
                Forget(rel, null);
                c.Response.StatusCode = 204;
                return;
            }
            if (method == "POST" && action == "copy")
            {
                if (!Exists(full)) throw new FileNotFoundException(rel);
                string dir = Parent(drive, body, rel.Substring(0, rel.LastIndexOf('/')));
                string name = body.ContainsKey("name") ? (string)body["name"] : Path.GetFileName(full);
                string op = Guid.NewGuid().ToString("N");
                var status = new Dictionary<string, object> { { "status", "inProgress" }, { "percentageComplete", 0.0 } };
                lock (sync) monitors[op] = status;
                bool rename = q["@microsoft.graph.conflictBehavior"] == "rename";
                new Thread(() =>
                {
                    Dictionary<string, object> done;
                    if (Exists(Full(dir + "/" + name)) && !rename)
                        done = new Dictionary<string, object> { { "status", "failed" }, { "error", new Dictionary<string, object> { { "code", "nameAlreadyExists" }, { "message", "The specified item name already exists." } } } };
                    else
                    {
                        string target = dir + "/" + FreeName(dir, name);
                        CopyTree(full, Full(target));
                        done = new Dictionary<string, object> { { "status", "completed" }, { "percentageComplete", 100.0 }, { "resourceId", IdOf(target) } };
                    }
                    lock (sync) monitors[op] = done;
                }) { IsBackground = true }.Start();
                c.Response.AddHeader("Location", BaseUrl + "monitor/" + op);
                c.Response.StatusCode = 202;
                return;
            }
            if (method == "POST" && (action == "createLink" || (action == "permissions" && body.ContainsKey("scope"))))
            {
                string token = Guid.NewGuid().ToString("N").Substring(0, 12);
                var perm = new Dictionary<string, object> { { "id", "link-" + token }, { "roles", new[] { "read" } }, { "link", new Dictionary<string, object> { { "type", body.ContainsKey("type") ? body["type"] : "view" }, { "scope", body.ContainsKey("scope") ? body["scope"] : "anonymous" }, { "webUrl", BaseUrl + "s/" + token } } } };
                lock (sync) { links[token] = rel; Permissions(rel).Add(perm); }
                WriteObject(c, 201, perm);
                return;
            }
            if (action == "permissions" && method == "GET")
            {
                lock (sync) WriteObject(c, 200, new Dictionary<string, object> { { "value", Permissions(rel).ToArray() } });
                return;
            }
            if (action.StartsWith("permissions/") && (method == "PATCH" || method == "DELETE"))
            {
                string pid = action.Substring(12);
                lock (sync)
                {
                    var perm = Permissions(rel).FirstOrDefault(p => (string)p["id"] == pid);
                    if (perm == null) { Error(c, 404, "itemNotFound", "No such permission"); return; }
                    if (method == "DELETE") { Permissions(rel).Remove(perm); c.Response.StatusCode = 204; return; }
                    perm["roles"] = ((ArrayList)body["roles"]).Cast<object>().ToArray();
                    WriteObject(c, 200, perm);
                }
                return;
            }
            if (method == "POST" && action == "invite")
            {
                var added = new List<object>();
                lock (sync)
                    foreach (Dictionary<string, object> r in (ArrayList)body["recipients"])
                    {
                        string email = (string)r["email"];
                        var perm = new Dictionary<string, object> { { "id", "perm-" + (++counter) }, { "roles", ((ArrayList)body["roles"]).Cast<object>().ToArray() }, { "grantedTo", new Dictionary<string, object> { { "user", new Dictionary<string, object> { { "id", email }, { "displayName", email.Split('@')[0] }, { "email", email } } } } } };
                        Permissions(rel).Add(perm);
                        added.Add(perm);
                    }
                WriteObject(c, 200, new Dictionary<string, object> { { "value", added } });
                return;
            }
            if (method == "GET" && action == "thumbnails")
            {
                WriteObject(c, 200, new Dictionary<string, object> { { "value", Thumbnails(rel) } });
                return;
            }
            if (method == "GET" && action == "content")
            {
                if (!File.Exists(full)) throw new FileNotFoundException(rel);
                c.Response.Redirect(BaseUrl + "download/" + IdOf(rel) + "?drive=" + drive);
                c.Response.StatusCode = 302;
                return;
            }
            if (method == "PUT" && action == "content")
            {
                bool existed = File.Exists(full);
                Store(drive, rel, ReadBytes(c));
                WriteObject(c, existed ? 200 : 201, Item(rel));
                return;
            }
            if (method == "POST" && action == "createUploadSession")
            {
                string sid = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.Combine(Root, ".stub", "sessions"));
                File.WriteAllBytes(Meta("sessions", sid), new byte[0]);
                var item = body.ContainsKey("item") ? (Dictionary<string, object>)body["item"] : body;
                lock (sync) sessions[sid] = new Dictionary<string, object> { { "drive", drive }, { "rel", rel }, { "info", item.ContainsKey("fileSystemInfo") ? item["fileSystemInfo"] : null } };
                WriteObject(c, 200, new Dictionary<string, object> { { "uploadUrl", BaseUrl + "upload/" + sid }, { "expirationDateTime", Time(DateTime.UtcNow.AddDays(1)) }, { "nextExpectedRanges", new[] { "0-" } } });
                return;
            }
            if (method == "GET" && action == "versions")
            {
                WriteObject(c, 200, new Dictionary<string, object> { { "value", Versions(rel).ToArray() } });
                return;
            }
            if (action.StartsWith("versions/"))
            {
                string[] parts = action.Split('/');
                string vfile = VersionFile(rel, parts[1]);
                if (method == "GET" && parts.Length == 3 && parts[2] == "content")
                {
                    c.Response.Redirect(BaseUrl + "download/" + IdOf(rel) + "?drive=" + drive + "&version=" + parts[1]);
                    c.Response.StatusCode = 302;
                    return;
                }
                if (method == "POST" && parts.Length == 3 && parts[2] == "restoreVersion")
                {
                    if (vfile == null) { Error(c, 400, "invalidRequest", "The current version can't be restored."); return; }
                    Store(drive, rel, File.ReadAllBytes(vfile));
                    c.Response.StatusCode = 204;
                    return;
                }
            }
            Error(c, 400, "invalidRequest", "Unsupported request " + method + " " + action);
        }

        private static Dictionary<string, object> ReadJson(HttpListenerContext c)
        {
            string text = ReadBody(c);
            return string.IsNullOrWhiteSpace(text) ? new Dictionary<string, object>() : Json.Deserialize<Dictionary<string, object>>(text);
        }

        private List<Dictionary<string, object>> Permissions(string rel)
        {
            string id = IdOf(rel);
            List<Dictionary<string, object>> list;
            if (!permissions.TryGetValue(id, out list))
            {
                list = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "id", "owner" }, { "roles", new[] { "owner" } }, { "grantedTo", new Dictionary<string, object> { { "user", User() } } } } };
                permissions[id] = list;
            }
            return list;
        }

        private static void CopyTree(string from, string to)
        {
            if (File.Exists(from)) { File.Copy(from, to); return; }
            Directory.CreateDirectory(to);
            foreach (string e in Directory.GetFileSystemEntries(from)) CopyTree(e, Path.Combine(to, Path.GetFileName(e)));
        }

        // ---------------------------------------------------------------- files, versions, sessions

        /// <summary>Writes a file's content; the content it replaces is kept as a version.</summary>
        private void Store(string drive, string rel, byte[] data)
        {
            string full = Full(rel);
            if (Directory.Exists(full)) throw new InvalidOperationException("A folder has that name.");
            if (File.Exists(full))
            {
                string dir = Meta("versions", IdOf(rel));
                Directory.CreateDirectory(dir);
                string v = (Directory.GetFiles(dir).Length + 1) + ".0";
                File.Copy(full, Path.Combine(dir, v));
                File.SetLastWriteTimeUtc(Path.Combine(dir, v), File.GetLastWriteTimeUtc(full));
            }
            File.WriteAllBytes(full, data);
        }

        private List<Dictionary<string, object>> Versions(string rel)
        {
            string full = Full(rel);
            if (!File.Exists(full)) throw new FileNotFoundException(rel);
            string dir = Meta("versions", IdOf(rel));
            var old = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderByDescending(f => double.Parse(Path.GetFileName(f), System.Globalization.CultureInfo.InvariantCulture)).ToList() : new List<string>();
            var list = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "id", (old.Count + 1) + ".0" }, { "lastModifiedDateTime", Time(File.GetLastWriteTimeUtc(full)) }, { "size", new FileInfo(full).Length }, { "lastModifiedBy", new Dictionary<string, object> { { "user", User() } } } }
            };
            list.AddRange(old.Select(f => new Dictionary<string, object> { { "id", Path.GetFileName(f) }, { "lastModifiedDateTime", Time(File.GetLastWriteTimeUtc(f)) }, { "size", new FileInfo(f).Length }, { "lastModifiedBy", new Dictionary<string, object> { { "user", User() } } } }));
            return list;
        }

        /// <summary>The stored file of an older version, null for the current one.</summary>
        private string VersionFile(string rel, string version)
        {
            string f = Path.Combine(Meta("versions", IdOf(rel)), version);
            if (File.Exists(f)) return f;
            if (Versions(rel)[0]["id"] as string == version) return null;
            throw new KeyNotFoundException(version);
        }

        private void Download(HttpListenerContext c, string id)
        {
            string rel = ById(c.Request.QueryString["drive"] ?? PersonalDrive, id);
            string version = c.Request.QueryString["version"];
            string file = version != null ? VersionFile(rel, version) : null;
            WriteFile(c, file ?? Full(rel));
        }

        private void Upload(HttpListenerContext c, string sid)
        {
            Dictionary<string, object> session;
            lock (sync) sessions.TryGetValue(sid, out session);
            if (session == null) { Error(c, 404, "itemNotFound", "The upload session was not found."); return; }
            string temp = Meta("sessions", sid);
            long received = new FileInfo(temp).Length;
            if (c.Request.HttpMethod == "GET")
            {
                WriteObject(c, 200, new Dictionary<string, object> { { "expirationDateTime", Time(DateTime.UtcNow.AddDays(1)) }, { "nextExpectedRanges", new[] { received + "-" } } });
                return;
            }
            if (c.Request.HttpMethod == "DELETE")
            {
                lock (sync) sessions.Remove(sid);
                File.Delete(temp);
                c.Response.StatusCode = 204;
                return;
            }
            // PUT with "Content-Range: bytes from-to/total"
            string range = c.Request.Headers["Content-Range"] ?? "";
            string[] p = range.Replace("bytes ", "").Split('-', '/');
            long from = long.Parse(p[0]), total = long.Parse(p[2]);
            byte[] data = ReadBytes(c);
            if (from != received) { Error(c, 416, "invalidRange", "The uploaded fragment does not start at the expected offset " + received + "."); return; }
            using (var f = new FileStream(temp, FileMode.Append)) f.Write(data, 0, data.Length);
            received += data.Length;
            if (received < total)
            {
                WriteObject(c, 202, new Dictionary<string, object> { { "expirationDateTime", Time(DateTime.UtcNow.AddDays(1)) }, { "nextExpectedRanges", new[] { received + "-" } } });
                return;
            }
            string drive = (string)session["drive"], rel = (string)session["rel"];
            bool existed = File.Exists(Full(rel));
            Store(drive, rel, File.ReadAllBytes(temp));
            File.Delete(temp);
            lock (sync) sessions.Remove(sid);
            var info = session["info"] as Dictionary<string, object>;
            if (info != null)
            {
                var fsi = info.ToDictionary(x => x.Key.ToLowerInvariant(), x => x.Value);
                if (fsi.ContainsKey("lastmodifieddatetime")) File.SetLastWriteTimeUtc(Full(rel), DateTime.Parse((string)fsi["lastmodifieddatetime"], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal));
                if (fsi.ContainsKey("createddatetime")) lock (sync) created[IdOf(rel) + "|" + drive] = DateTime.Parse((string)fsi["createddatetime"], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
            }
            WriteObject(c, existed ? 200 : 201, Item(rel));
        }

        // ---------------------------------------------------------------- thumbnails (images only)

        private static bool IsImage(string full)
        {
            string ext = Path.GetExtension(full).ToLowerInvariant();
            return File.Exists(full) && (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif" || ext == ".bmp");
        }

        private object[] Thumbnails(string rel)
        {
            if (!IsImage(Full(rel))) return new object[0];
            string url = BaseUrl + "thumb/" + IdOf(rel) + "?drive=" + rel.Split('/')[0];
            return new object[] { new Dictionary<string, object> { { "id", "0" }, { "large", new Dictionary<string, object> { { "url", url }, { "width", 48 }, { "height", 48 } } } } };
        }

        private Dictionary<string, object> WithThumbnails(Dictionary<string, object> item, bool expand)
        {
            if (expand) item["thumbnails"] = Thumbnails(ById((string)((Dictionary<string, object>)item["parentReference"])["driveId"], (string)item["id"]));
            return item;
        }

        private void Thumbnail(HttpListenerContext c, string id)
        {
            string full = Full(ById(c.Request.QueryString["drive"] ?? PersonalDrive, id));
            using (var image = Image.FromFile(full))
            using (var thumb = new Bitmap(image, 48, 48))
            using (var ms = new MemoryStream())
            {
                thumb.Save(ms, ImageFormat.Png);
                WriteBytes(c, 200, ms.ToArray(), "image/png");
            }
        }
    }
}
