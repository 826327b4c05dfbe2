using System;
using System.IO;
using System.Linq;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

namespace Copy.Tests
{
    /// <summary>One stand-in for the whole class; its hosts are redirected once per process.</summary>
    public class CopyFixture : IDisposable
    {
        public CopyServer Server { get; private set; }

        public CopyFixture()
        {
            Server = new CopyServer(Path.Combine(Path.GetTempPath(), "copy-stub-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply(Server.Redirects);
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Server.Root, true);
        }
    }

    public class CopyTests : IClassFixture<CopyFixture>
    {
        private readonly CopyServer server;

        public CopyTests(CopyFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>An account as the program keeps it after the sign-in: the two tokens, protected.</summary>
        private ICloudProvider SignedIn(string web, string weap)
        {
            Account account = new Account { Provider = "Copy", Name = "Test User" };
            account.SetProperty("web", Utils.ProtectString(web));
            account.SetProperty("weap", Utils.ProtectString(weap));
            ICloudProvider provider = PluginLoader.CreateProvider("Copy");
            Assert.NotNull(provider);
            Assert.True(provider.DoLogin(account));
            return provider;
        }

        [Fact]
        public void InitializeListsTheRootsAndQuota()
        {
            Directory.CreateDirectory(Path.Combine(server.Root, "Documents"));
            Directory.CreateDirectory(Path.Combine(server.Root, "Photos"));
            File.WriteAllBytes(Path.Combine(server.Root, "Photos", "a.jpg"), new byte[2500]);
            string[] tokens = server.IssueTokens();
            ICloudProvider provider = SignedIn(tokens[0], tokens[1]);

            Assert.True(provider.Initialize());

            Assert.Equal(new[] { "Documents", "Photos" }, provider.Roots.Select(r => r.Name).OrderBy(n => n).ToArray());
            Assert.Equal("/Photos", provider.Roots.Single(r => r.Name == "Photos").Id);
            Assert.Equal(CopyServer.QuotaBytes, provider.Quota);
            Assert.Equal(CopyServer.QuotaBytes - 2500, provider.Available);
        }

        [Fact]
        public void RootsKeepTheirCreationTimeToTheSecond()
        {
            Directory.CreateDirectory(Path.Combine(server.Root, "Dated"));
            DateTime created = Directory.GetCreationTimeUtc(Path.Combine(server.Root, "Dated"));
            string[] tokens = server.IssueTokens();
            ICloudProvider provider = SignedIn(tokens[0], tokens[1]);

            Assert.True(provider.Initialize());

            DateTime expected = new DateTime(created.Year, created.Month, created.Day, created.Hour, created.Minute, created.Second, DateTimeKind.Utc);
            Assert.Equal(expected, provider.Roots.Single(r => r.Name == "Dated").CreatedTime.ToUniversalTime());
        }

        [Fact]
        public void TokensTheServiceRefusesFailTheStart()
        {
            ICloudProvider provider = SignedIn("not-issued", "not-issued");

            Assert.False(provider.RefreshQuota());
            Assert.False(provider.Initialize());
            Assert.Null(provider.Roots);
        }
    }
}
