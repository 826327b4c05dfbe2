// Stand-in for the version service that the program's main window asks at start and from
// Help > Check for updates (checkversion/?v=VERSION...). The newest version is the text of
// Root/version.txt (the test writes it): an older v gets the download address of the newest
// version, the same or a newer v gets "ok". Promotions are never offered.
using System;
using System.IO;
using System.Net;

namespace Stubs
{
    public class VersionServiceServer : StubServer
    {
        public VersionServiceServer(string root) : base(root)
        {
        }

        protected override void Handle(HttpListenerContext context)
        {
            string file = Path.Combine(Root, "version.txt");
            Version newest = new Version(File.Exists(file) ? File.ReadAllText(file).Trim() : "0.0");
            Version asked = new Version(context.Request.QueryString["v"] ?? "0.0");
            string version = asked < newest ? "http://www.filesapp.example/download/" + context.Request.QueryString["s"] + "-" + newest + ".exe" : "ok";
            WriteJson(context, 200, "{\"version\":\"" + version + "\",\"promo\":\"\"}");
        }

        public static void Main(string[] args)
        {
            Run(root => new VersionServiceServer(root), args);
        }
    }
}
