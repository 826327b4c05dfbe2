using System.IO;
using System.Linq;
using System.Reflection;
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
    }
}
