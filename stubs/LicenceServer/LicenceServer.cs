// Stand-in for the licence server that the program's activation dialog (store/activate.php) and its
// online licence check (store/checklic.php) call. It issues no licences: an activation code is known
// only when Root/codes/<code> exists, and the stand-in never creates one, so every activation is
// refused ("2", invalid code) and every licence check answers "4" (not activated). Each request is
// appended to Root/requests.log.
using System;
using System.IO;
using System.Net;

namespace Stubs
{
    public class LicenceServerServer : StubServer
    {
        public LicenceServerServer(string root) : base(root)
        {
            Directory.CreateDirectory(Path.Combine(Root, "codes"));
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string code = context.Request.QueryString["act"] ?? "";
            lock (this)
            {
                File.AppendAllText(Path.Combine(Root, "requests.log"), path + " hd=" + context.Request.QueryString["hd"] + " act=" + code + Environment.NewLine);
            }
            bool known = code.Length > 0 && code.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(Path.Combine(Root, "codes", code));
            if (path.EndsWith("/activate.php"))
            {
                WriteText(context, 200, known ? "3" : "2");
            }
            else if (path.EndsWith("/checklic.php"))
            {
                WriteText(context, 200, "4");
            }
            else
            {
                WriteText(context, 404, "");
            }
        }

        public static void Main(string[] args)
        {
            Run(root => new LicenceServerServer(root), args);
        }
    }
}
