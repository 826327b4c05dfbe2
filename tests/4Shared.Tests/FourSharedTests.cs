using System.IO;
using System.Linq;
using System.Reflection;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using Xunit;
using Tests.Common;

namespace FourShared.Tests
{
    public class FourSharedTests
    {
        [Fact]
        public void ThePluginIsListedUnderTheAccountsName()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("4Shared");

            Assert.NotNull(provider);
            Assert.Equal("4Shared plugin", provider.GetType().GetCustomAttributes(typeof(PluginDescriptionAttribute), false).Single().ToString());
        }

        // The sign-in's first request finds no service: its window closes itself and is not shown.
        [Fact]
        public void AddAccount_WithTheServiceUnreachable_GivesNoAccount()
        {
            ServiceRedirect.Apply("https://www.4shared.com/=http://127.0.0.1:1/");
            Assert.Null(PluginLoader.CreateProvider("4Shared").AddAccount());
        }
    }
}
