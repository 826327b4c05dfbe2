using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using Stubs;

namespace OneDriveForBusiness.Tests
{
    /// <summary>
    /// The Graph stand-in for the whole test run, with the service's hosts pointed at it, and the
    /// plug-in created as the program's PluginManager does (a DLL in a folder under Plugins, the
    /// type whose PluginName matches).
    /// </summary>
    public static class Env
    {
        public static readonly GraphServer Server;

        static Env()
        {
            Server = new GraphServer(Path.Combine(Path.GetTempPath(), "graph-012-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply("https://graph.microsoft.com/=" + Server.BaseUrl + ";https://login.microsoftonline.com/=" + Server.BaseUrl);
        }

        public static ICloudProvider CreateProvider(string name)
        {
            return global::Tests.Common.PluginLoader.CreateProvider(name);
        }

        /// <summary>An account as the program keeps it, holding tokens the stand-in issued through its sign-in flow.</summary>
        public static Account NewAccount(string provider)
        {
            var request = (HttpWebRequest)WebRequest.Create(Server.BaseUrl + "common/oauth2/authorize?response_type=code&client_id=x&redirect_uri=" + Uri.EscapeDataString("http://localhost/CloudDrives/Auth/OneDriveForBusiness"));
            request.AllowAutoRedirect = false;
            string code;
            using (var response = request.GetResponse())
                code = Regex.Match(response.Headers["Location"], "code=([^&]+)").Groups[1].Value;
            string json;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                json = client.UploadString(Server.BaseUrl + "common/oauth2/token", "grant_type=authorization_code&code=" + code);
            }
            var tokens = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            var account = new Account { Name = "user@stub.example", Provider = provider };
            account.SetProperty("OneDriveForBusiness.AccessToken", Utils.ProtectString((string)tokens["access_token"]));
            account.SetProperty("OneDriveForBusiness.ExpireTime", DateTime.Now.AddSeconds(int.Parse((string)tokens["expires_in"])));
            account.SetProperty("OneDriveForBusiness.RefreshToken", Utils.ProtectString((string)tokens["refresh_token"]));
            return account;
        }

        /// <summary>A fresh library on the stand-in, logged in and initialized; returns the provider and the library's root.</summary>
        public static ICloudProvider SharePoint(out ICloudFolder library)
        {
            string name = "Lib" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Directory.CreateDirectory(Server.DrivePath(name));
            ICloudProvider provider = CreateProvider("SharePoint");
            Assert(provider.DoLogin(NewAccount("SharePoint")), "login");
            Assert(provider.Initialize(), "initialize");
            library = provider.Roots.Find(r => r.Name == name);
            library.Refresh();
            return provider;
        }

        private static void Assert(bool ok, string what)
        {
            if (!ok) throw new Exception(what + " failed");
        }
    }
}
