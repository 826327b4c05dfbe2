using System;
using System.IO;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;

namespace GoogleDrive.Tests
{
    /// <summary>One stand-in for the class; the service's hosts point at it (process-wide, once).</summary>
    public class GoogleDriveFixture : IDisposable
    {
        public GoogleDriveServer Server { get; private set; }

        public GoogleDriveFixture()
        {
            Server = new GoogleDriveServer(Path.Combine(Path.GetTempPath(), "gdrive-stub-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply("https://www.googleapis.com/=" + Server.BaseUrl + ";https://accounts.google.com/=" + Server.BaseUrl);
        }

        /// <summary>
        /// Creates the provider as the program's loader (AirExplorer.PluginManager.CreateProvider) does:
        /// the DLLs one folder below Plugins/, the ICloudProvider subclass whose PluginName is the
        /// account's provider. (Under the test host Application.StartupPath is the host's folder, so
        /// the Plugins/ folder beside the test assembly is scanned here.)
        /// </summary>
        public ICloudProvider CreateProvider()
        {
            foreach (string dir in Directory.GetDirectories(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins")))
                foreach (string dll in Directory.GetFiles(dir, "*.dll"))
                {
                    Type[] types;
                    try { types = System.Reflection.Assembly.LoadFile(dll).GetTypes(); }
                    catch { continue; } // as the loader does: a DLL that doesn't load is skipped
                    foreach (Type type in types)
                    {
                        var names = type.GetCustomAttributes(typeof(CloudClient.Plugins.PluginNameAttribute), false);
                        if (type.IsSubclassOf(typeof(ICloudProvider)) && names.Length > 0 && names[0].ToString() == "GoogleDrive")
                            return (ICloudProvider)Activator.CreateInstance(type);
                    }
                }
            throw new InvalidOperationException("plug-in GoogleDrive not found in Plugins/");
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Server.Root, true);
        }
    }

    public class GoogleDriveTests : IClassFixture<GoogleDriveFixture>
    {
        private readonly GoogleDriveFixture fixture;

        public GoogleDriveTests(GoogleDriveFixture fixture)
        {
            this.fixture = fixture;
        }

        // DoLogin with an expired access token trades the stored refresh token at the token
        // endpoint and keeps the new token and its expiry in the account.
        [Fact]
        public void ExpiredTokenIsRefreshed()
        {
            string refresh;
            string old = fixture.Server.IssueTokens(out refresh);
            var account = new Account { Provider = "GoogleDrive", Name = "Stand-in User" };
            account.SetProperty("AccessToken", Utils.ProtectString(old));
            account.SetProperty("Expires_in", DateTime.Now.AddMinutes(-5));
            account.SetProperty("RefreshToken", Utils.ProtectString(refresh));

            Assert.True(fixture.CreateProvider().DoLogin(account));

            string renewed = Utils.UnProtectString(account.GetPropertyString("AccessToken", ""));
            Assert.NotEqual(old, renewed);
            Assert.True(fixture.Server.IsValidToken(renewed));
            Assert.True((DateTime)account.GetProperty("Expires_in", DateTime.MinValue) > DateTime.Now);
        }
    }
}
