// Stand-in for the bug-report service that the program's error report posts to
// (bugReport/sendbug.php). Each report is stored as Root/reports/<n>.txt (its form fields, one
// "name=value" a line) and answered with the report's number.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Stubs
{
    public class BugReportServer : StubServer
    {
        public BugReportServer(string root) : base(root)
        {
            Directory.CreateDirectory(Path.Combine(Root, "reports"));
        }

        protected override void Handle(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/sendbug.php"))
            {
                WriteText(context, 404, "");
                return;
            }
            NameValueCollection form = Form(context);
            StringBuilder text = new StringBuilder();
            foreach (string key in form.AllKeys)
            {
                text.Append(key + "=" + form[key] + "\n");
            }
            int number;
            lock (this)
            {
                number = Directory.GetFiles(Path.Combine(Root, "reports")).Length + 1;
                File.WriteAllText(Path.Combine(Root, "reports", number + ".txt"), text.ToString());
            }
            WriteText(context, 200, "Report " + number + " received");
        }

        public static void Main(string[] args)
        {
            Run(root => new BugReportServer(root), args);
        }
    }
}
