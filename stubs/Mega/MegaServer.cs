// Stand-in for the MEGA command API (POST https://g.api.mega.co.nz/cs?id=N[&sid=S] with a JSON
// array of commands), for part 020. It holds one account whose keys it made with the service's
// scheme: a salt, a password key and user hash derived with PBKDF2-HMAC-SHA512, a master key
// stored encrypted with the password key, an RSA key pair whose private half is stored encrypted
// with the master key, and session ids sent RSA-encrypted. The account's nodes mirror the Root
// folder: every folder and file there is a node with its own key and encrypted name (the nodes
// follow the disk again at each listing); the trash is Root/.trash. A file's key holds a random
// AES key and counter nonce and the file's meta-MAC (CBC-MACs of its chunks), and the file is
// served AES-CTR encrypted with it. Uploads arrive encrypted (u gives the link; POST
// /ul/TOKEN/OFFSET per chunk; the chunk that completes the file is answered with a 27-byte
// upload handle); p with that handle decrypts the upload with the node key it is given, checks
// the meta-MAC and stores the file (a file node that a new one of the same name joins is kept
// on disk as NAME~HANDLE). Commands: us0 (salt), us (login), uq (quota from the
// folder's size), f (all nodes; "ok" holds the keys of the folders Share made
// incoming shares), p (new folder, a finished upload, or a copy of a file node), a
// (new attributes = rename), m (move), d (delete), g (download link: GET /dl/HANDLE, with
// ranges), u (upload link), l (public link handle). Errors come back as a bare "-N" as the client reads them (-9 not found / refused
// login, -15 bad session, -2 bad arguments).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class MegaServer : StubServer
    {
        public const string Email = "user@example.com";
        public const string Password = "secret";
        public const long QuotaBytes = 50L * 1024 * 1024 * 1024;

        private class Node
        {
            public string Handle, Parent, Attributes, Key, PublicHandle, DiskName;
            public int Type, Time;
            public byte[] NodeKey;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
        private readonly Dictionary<string, byte[]> shareKeys = new Dictionary<string, byte[]>();

        private class Upload
        {
            public byte[] Data;
            public long Received;
            public string Handle;
        }
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
        private readonly string userHandle;
        private readonly byte[] salt, passwordKey, masterKey;
        private readonly string userHash;
        private readonly RSAParameters rsa;
        private string rootHandle, trashHandle;

        public MegaServer(string root) : base(root)
        {
            userHandle = UrlBase64(Random(8));
            salt = Random(32);
            var derived = new Rfc2898DeriveBytes(PackPassword(Password), salt, 100000, HashAlgorithmName.SHA512).GetBytes(32);
            passwordKey = derived.Take(16).ToArray();
            userHash = UrlBase64(derived.Skip(16).ToArray());
            masterKey = Random(16);
            using (var r = new RSACryptoServiceProvider(2048)) rsa = r.ExportParameters(true);
            Directory.CreateDirectory(TrashPath);
            Load();
        }

        /// <summary>The folder that holds the account's trash.</summary>
        public string TrashPath { get { return Path.Combine(Root, ".trash"); } }

        /// <summary>How many logins (us) the stand-in accepted and refused.</summary>
        public int LoginsAccepted { get; private set; }

        public int LoginsRefused { get; private set; }

        /// <summary>Ends every session, as the service does when one expires.</summary>
        public void ExpireSessions()
        {
            lock (sync) sessions.Clear();
        }

        /// <summary>
        /// Makes the folder at this path an incoming share: the keys of the nodes right in it go out
        /// as "FOLDER:key" under the share's own key, which "f" lists in "ok" under the master key.
        /// </summary>
        public void Share(string path)
        {
            lock (sync)
            {
                Sync(Root, rootHandle);
                shareKeys[nodes.Values.First(n => n.Type == 1 && PathOf(n) == path).Handle] = Random(16);
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath.StartsWith("/dl/"))
            {
                Download(context, context.Request.Url.AbsolutePath.Substring(4));
                return;
            }
            if (context.Request.Url.AbsolutePath.StartsWith("/ul/") && context.Request.HttpMethod == "POST")
            {
                string[] parts = context.Request.Url.AbsolutePath.Substring(4).Split('/');
                byte[] chunk = ReadBytes(context);
                Upload upload;
                lock (sync)
                {
                    if (parts.Length != 2 || !uploads.TryGetValue(parts[0], out upload) || long.Parse(parts[1]) + chunk.Length > upload.Data.Length)
                    {
                        WriteText(context, 200, "-2");
                        return;
                    }
                    Array.Copy(chunk, 0, upload.Data, long.Parse(parts[1]), chunk.Length);
                    upload.Received += chunk.Length;
                    if (upload.Received == upload.Data.Length)
                    {
                        upload.Handle = UrlBase64(Random(27));
                    }
                }
                WriteText(context, 200, upload.Handle ?? "");
                return;
            }
            if (context.Request.Url.AbsolutePath != "/cs" || context.Request.HttpMethod != "POST")
            {
                WriteText(context, 404, "");
                return;
            }
            var commands = (object[])json.DeserializeObject(ReadBody(context));
            var results = new List<object>();
            lock (sync)
            {
                bool signedIn = sessions.Contains(context.Request.QueryString["sid"] ?? "");
                foreach (Dictionary<string, object> command in commands)
                {
                    string a = (string)command["a"];
                    object result = a == "us0" || a == "us" ? Login(a, command) : !signedIn ? -15 : Run(a, command);
                    if (result is int && (int)result < 0)
                    {
                        WriteText(context, 200, result.ToString());
                        return;
                    }
                    results.Add(result);
                }
            }
            WriteJson(context, 200, json.Serialize(results));
        }

        private object Login(string a, Dictionary<string, object> command)
        {
            if ((string)command["user"] != Email) return -9;
            if (a == "us0") return new Dictionary<string, object> { { "result", "SUCCESS" }, { "v", 2 }, { "s", UrlBase64(salt) } };
            if ((string)command["uh"] != userHash)
            {
                LoginsRefused++;
                return -9;
            }
            // The session id is the first 43 bytes of the number that the client decrypts with its private key.
            var sid = Random(43);
            sid[0] |= 1;
            var plain = sid.Concat(Random(rsa.Modulus.Length - 1 - sid.Length)).ToArray();
            var c = BigInteger.ModPow(ToBig(plain), ToBig(rsa.Exponent), ToBig(rsa.Modulus));
            sessions.Add(UrlBase64(sid));
            LoginsAccepted++;
            var privk = new[] { rsa.P, rsa.Q, rsa.D, rsa.InverseQ }.SelectMany(Mpi).ToList();
            while (privk.Count % 16 != 0) privk.Add(0);
            return new Dictionary<string, object> {
                { "u", userHandle },
                { "k", UrlBase64(Aes(masterKey, passwordKey, true)) },
                { "privk", UrlBase64(Aes(privk.ToArray(), masterKey, true)) },
                { "csid", UrlBase64(Mpi(FromBig(c)).ToArray()) } };
        }

        private object Run(string a, Dictionary<string, object> command)
        {
            Node node;
            switch (a)
            {
                case "uq":
                    long used = new DirectoryInfo(Root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                    return new Dictionary<string, object> { { "mstrg", QuotaBytes }, { "cstrg", used } };
                case "f":
                    Sync(Root, rootHandle);
                    Sync(TrashPath, trashHandle);
                    return new Dictionary<string, object> { { "f", nodes.Values.Select(Describe).ToArray() }, { "ok", shareKeys.Select(s => new Dictionary<string, object> { { "h", s.Key }, { "k", UrlBase64(Aes(s.Value, masterKey, true)) } }).ToArray() } };
                case "p":
                    Node parent;
                    if (!nodes.TryGetValue((string)command["t"], out parent)) return -9;
                    var created = new List<object>();
                    foreach (Dictionary<string, object> n in (object[])command["n"])
                    {
                        var key = Aes(FromUrlBase64(((string)n["k"]).Substring(((string)n["k"]).IndexOf(':') + 1)), masterKey, false);
                        string name = NameOf((string)n["a"], key);
                        Node source;
                        if (name == null) return -2;
                        if ((int)n["t"] == 1)
                        {
                            node = Add(parent.Handle, 1, name, key, (string)n["a"]);
                            Directory.CreateDirectory(PathOf(node));
                        }
                        else if ((int)n["t"] == 0 && nodes.TryGetValue((string)n["h"], out source) && source.Type == 0)
                        {
                            string copied = Path.Combine(PathOf(parent), name);
                            SetAside(parent, name);
                            File.Copy(PathOf(source), copied);
                            node = Add(parent.Handle, 0, name, key, (string)n["a"]);
                        }
                        else if ((int)n["t"] == 0 && uploads.Values.Any(u => u.Handle == (string)n["h"]) && key.Length == 32)
                        {
                            var upload = uploads.First(u => u.Value.Handle == (string)n["h"]);
                            byte[] data = Crypt(upload.Value.Data, key);
                            // The node key carries the meta-MAC that the client computed over the plain file.
                            if (!MetaMac(data, AttributeKey(key), key.Skip(16).Take(8).ToArray()).SequenceEqual(key.Skip(24))) return -2;
                            SetAside(parent, name);
                            File.WriteAllBytes(Path.Combine(PathOf(parent), name), data);
                            uploads.Remove(upload.Key);
                            node = Add(parent.Handle, 0, name, key, (string)n["a"]);
                        }
                        else return -2;
                        created.Add(Describe(node));
                    }
                    return new Dictionary<string, object> { { "f", created.ToArray() } };
                case "a":
                    if (!nodes.TryGetValue((string)command["n"], out node) || node.NodeKey == null) return -9;
                    string newName = NameOf((string)command["attr"], node.NodeKey);
                    if (newName == null) return -2;
                    string from = PathOf(node);
                    node.Attributes = (string)command["attr"];
                    node.DiskName = null;
                    MoveOnDisk(from, Path.Combine(Path.GetDirectoryName(from), newName));
                    return 0;
                case "m":
                    Node target;
                    if (!nodes.TryGetValue((string)command["n"], out node) || !nodes.TryGetValue((string)command["t"], out target) || node.NodeKey == null) return -9;
                    string old = PathOf(node);
                    node.Parent = target.Handle;
                    MoveOnDisk(old, PathOf(node));
                    return 0;
                case "g":
                    if (!nodes.TryGetValue((string)command["n"], out node) || node.Type != 0) return -9;
                    return new Dictionary<string, object> { { "g", BaseUrl + "dl/" + node.Handle }, { "s", new FileInfo(PathOf(node)).Length } };
                case "u":
                    string token = UrlBase64(Random(16));
                    uploads[token] = new Upload { Data = new byte[Convert.ToInt64(command["s"])] };
                    return new Dictionary<string, object> { { "p", BaseUrl + "ul/" + token } };
                case "l":
                    if (!nodes.TryGetValue((string)command["n"], out node) || node.NodeKey == null) return -9;
                    return node.PublicHandle ?? (node.PublicHandle = UrlBase64(Random(6)));
                case "d":
                    if (!nodes.TryGetValue((string)command["n"], out node) || node.NodeKey == null) return -9;
                    string path = PathOf(node);
                    if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
                    Remove(node);
                    return 0;
                default:
                    return -2;
            }
        }

        private void Load()
        {
            var root = Add("", 2, null, null, "");
            rootHandle = root.Handle;
            trashHandle = Add("", 4, null, null, "").Handle;
        }

        /// <summary>Brings the nodes under a folder in line with the disk: new entries get nodes, vanished ones lose theirs.</summary>
        private void Sync(string folder, string parent)
        {
            var children = nodes.Values.Where(n => n.Parent == parent).ToDictionary(n => n, n => Path.Combine(folder, n.DiskName ?? NameOf(n.Attributes, n.NodeKey)));
            foreach (var child in children.Where(c => c.Key.Type == 1 ? !Directory.Exists(c.Value) : !File.Exists(c.Value)).ToList())
            {
                Remove(child.Key);
                children.Remove(child.Key);
            }
            foreach (var dir in Directory.GetDirectories(folder).Where(d => d != TrashPath))
            {
                var node = children.FirstOrDefault(c => c.Key.Type == 1 && c.Value == dir).Key ?? Add(parent, 1, Path.GetFileName(dir), Random(16), null);
                Sync(dir, node.Handle);
            }
            foreach (var file in Directory.GetFiles(folder).Where(f => !children.Any(c => c.Key.Type == 0 && c.Value == f)))
                Add(parent, 0, Path.GetFileName(file), FileKey(File.ReadAllBytes(file)), null);
        }

        private Node Add(string parent, int type, string name, byte[] key, string attributes)
        {
            var node = new Node { Handle = UrlBase64(Random(6)), Parent = parent, Type = type, NodeKey = key, Time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Attributes = attributes };
            if (key != null)
            {
                node.Key = userHandle + ":" + UrlBase64(Aes(key, masterKey, true));
                node.Attributes = attributes ?? UrlBase64(Aes(Pad(Encoding.UTF8.GetBytes("MEGA" + json.Serialize(new Dictionary<string, object> { { "n", name } }))), AttributeKey(key), true, CipherMode.CBC));
            }
            nodes[node.Handle] = node;
            return node;
        }

        /// <summary>
        /// A file key: the AES key XOR (nonce, meta-MAC), then the nonce, then the meta-MAC. The
        /// meta-MAC folds the CBC-MACs of the file's chunks (128 KiB, 256 KiB … 1 MiB, then 1 MiB
        /// each), each started from the nonce twice.
        /// </summary>
        private byte[] FileKey(byte[] data)
        {
            byte[] key = Random(16), nonce = Random(8), mac = MetaMac(data, key, nonce);
            var fileKey = new byte[32];
            for (int i = 0; i < 16; i++) fileKey[i] = (byte)(key[i] ^ (i < 8 ? nonce[i] : mac[i - 8]));
            Array.Copy(nonce, 0, fileKey, 16, 8);
            Array.Copy(mac, 0, fileKey, 24, 8);
            return fileKey;
        }

        private static byte[] MetaMac(byte[] data, byte[] key, byte[] nonce)
        {
            byte[] fileMac = new byte[16], mac = new byte[8];
            var bounds = new List<long> { 0 };
            for (int i = 1; i <= 8 && bounds.Last() < data.Length - i * 131072; i++) bounds.Add(bounds.Last() + i * 131072);
            while (bounds.Last() + 1048576 < data.Length) bounds.Add(bounds.Last() + 1048576);
            bounds.Add(data.Length);
            for (int c = 0; c + 1 < bounds.Count && data.Length > 0; c++)
            {
                byte[] chunkMac = nonce.Concat(nonce).ToArray();
                for (long pos = bounds[c]; pos < bounds[c + 1]; pos += 16)
                {
                    for (int i = 0; i < 16 && pos + i < bounds[c + 1]; i++) chunkMac[i] ^= data[pos + i];
                    chunkMac = Aes(chunkMac, key, true);
                }
                for (int i = 0; i < 16; i++) fileMac[i] ^= chunkMac[i];
                fileMac = Aes(fileMac, key, true);
            }
            if (data.Length > 0)
                for (int i = 0; i < 4; i++)
                {
                    mac[i] = (byte)(fileMac[i] ^ fileMac[i + 4]);
                    mac[i + 4] = (byte)(fileMac[i + 8] ^ fileMac[i + 12]);
                }
            return mac;
        }

        /// <summary>AES-CTR under a file key: the nonce, then the block number; the same both ways.</summary>
        private static byte[] Crypt(byte[] input, byte[] fileKey)
        {
            byte[] data = (byte[])input.Clone(), key = AttributeKey(fileKey), block = new byte[16];
            for (long pos = 0; pos < data.Length; pos++)
            {
                if (pos % 16 == 0)
                {
                    Array.Copy(fileKey, 16, block, 0, 8);
                    Array.Copy(BitConverter.GetBytes(pos / 16).Reverse().ToArray(), 0, block, 8, 8);
                    block = Aes(block, key, true);
                }
                data[pos] ^= block[pos % 16];
            }
            return data;
        }

        /// <summary>Serves a file AES-CTR encrypted with its key (the nonce, then the block number), honouring a "Range: bytes=N-[M]" header.</summary>
        private void Download(HttpListenerContext context, string handle)
        {
            Node node;
            byte[] data;
            lock (sync)
            {
                if (!nodes.TryGetValue(handle, out node) || node.Type != 0)
                {
                    WriteText(context, 404, "");
                    return;
                }
                data = Crypt(File.ReadAllBytes(PathOf(node)), node.NodeKey);
            }
            WriteRange(context, data);
        }

        private void Remove(Node node)
        {
            foreach (var child in nodes.Values.Where(n => n.Parent == node.Handle).ToList()) Remove(child);
            nodes.Remove(node.Handle);
        }

        private Dictionary<string, object> Describe(Node node)
        {
            var d = new Dictionary<string, object> { { "h", node.Handle }, { "p", node.Parent }, { "u", userHandle }, { "t", node.Type }, { "a", node.Attributes }, { "ts", node.Time } };
            byte[] shareKey;
            if (node.Key != null) d["k"] = shareKeys.TryGetValue(node.Parent, out shareKey) ? node.Parent + ":" + UrlBase64(Aes(node.NodeKey, shareKey, true)) : node.Key;
            if (node.Type == 0) d["s"] = new FileInfo(PathOf(node)).Length;
            return d;
        }

        /// <summary>The node's place in Root: its ancestors' names under Root (the root) or Root/.trash (the trash).</summary>
        private string PathOf(Node node)
        {
            if (node.Handle == rootHandle) return Root;
            if (node.Handle == trashHandle) return TrashPath;
            return Path.Combine(PathOf(nodes[node.Parent]), node.DiskName ?? NameOf(node.Attributes, node.NodeKey));
        }

        /// <summary>
        /// Names may repeat among a folder's nodes but not on disk: a file node that a new one of the
        /// same name joins is kept on disk as NAME~HANDLE.
        /// </summary>
        private void SetAside(Node parent, string name)
        {
            var old = nodes.Values.FirstOrDefault(n => n.Parent == parent.Handle && n.Type == 0 && PathOf(n) == Path.Combine(PathOf(parent), name));
            if (old == null) return;
            string from = PathOf(old);
            old.DiskName = name + "~" + old.Handle;
            File.Move(from, PathOf(old));
        }

        private string NameOf(string attributes, byte[] key)
        {
            string text = Encoding.UTF8.GetString(Aes(FromUrlBase64(attributes), AttributeKey(key), false, CipherMode.CBC)).TrimEnd('\0');
            if (!text.StartsWith("MEGA{")) return null;
            var attr = json.DeserializeObject(text.Substring(4)) as Dictionary<string, object>;
            return attr != null && attr.ContainsKey("n") ? attr["n"] as string : null;
        }

        private static void MoveOnDisk(string from, string to)
        {
            if (from == to) return;
            if (Directory.Exists(from)) Directory.Move(from, to); else File.Move(from, to);
        }

        private static byte[] AttributeKey(byte[] key)
        {
            return key.Length == 32 ? Enumerable.Range(0, 16).Select(i => (byte)(key[i] ^ key[i + 16])).ToArray() : key;
        }

        private static byte[] Aes(byte[] data, byte[] key, bool encrypt, CipherMode mode = CipherMode.ECB)
        {
            using (var aes = new AesManaged { Mode = mode, Padding = PaddingMode.None, Key = key, IV = new byte[16] })
            using (var t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                return t.TransformFinalBlock(data, 0, data.Length);
        }

        private static byte[] Pad(byte[] data)
        {
            var padded = new byte[(data.Length + 15) / 16 * 16];
            Array.Copy(data, padded, data.Length);
            return padded;
        }

        /// <summary>The password as big-endian 32-bit words, four characters to a word.</summary>
        private static byte[] PackPassword(string text)
        {
            var bytes = new byte[(text.Length + 3) / 4 * 4];
            for (int i = 0; i < text.Length; i++) bytes[i] = (byte)text[i];
            return bytes;
        }

        private static IEnumerable<byte> Mpi(byte[] bigEndian)
        {
            var big = ToBig(bigEndian);
            int bits = 0;
            for (var v = big; v > 0; v >>= 1) bits++;
            return new[] { (byte)(bits >> 8), (byte)bits }.Concat(FromBig(big));
        }

        private static BigInteger ToBig(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        private static byte[] FromBig(BigInteger value)
        {
            var bytes = value.ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            return bytes.Length == 0 ? new byte[1] : bytes;
        }

        private byte[] Random(int length)
        {
            var bytes = new byte[length];
            random.GetBytes(bytes);
            return bytes;
        }

        private static string UrlBase64(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromUrlBase64(string data)
        {
            data = data.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(data + new string('=', (4 - data.Length % 4) % 4));
        }

        public static void Main(string[] args)
        {
            Run(root => new MegaServer(root), args);
        }
    }
}
