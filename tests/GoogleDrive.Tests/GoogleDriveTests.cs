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

        /// <summary>Creates the provider as the program does: its loader, by the plug-in's name.</summary>
        public ICloudProvider CreateProvider()
        {
            var loaderType = typeof(ICloudProvider).Assembly.GetType("AirExplorer.PluginManager");
            var loader = Activator.CreateInstance(loaderType, true);
            var provider = (ICloudProvider)loaderType.GetMethod("CreateProvider").Invoke(loader, new object[] { "GoogleDrive" });
            Assert.NotNull(provider);
            return provider;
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
