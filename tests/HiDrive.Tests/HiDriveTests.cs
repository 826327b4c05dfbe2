using CloudClient.Export;
using CloudClient.Model;
using Xunit;

namespace HiDrive.Tests
{
    /// <summary>
    /// Part 008 (HiDrive) as the program loads it. The account holds the bearer token it was given;
    /// browsing and every other job stop at the hidden address strings (see README), so only the
    /// sign-in is tested here.
    /// </summary>
    public class HiDriveTests
    {
        [Fact]
        public void SignIn_UsesTheStoredBearerToken_AndFailsWithoutOne()
        {
            ICloudProvider provider = Plugins.CreateProvider("HiDrive");
            var account = new Account { Provider = "HiDrive", Name = "user" };
            Assert.False(provider.DoLogin(account));
            account.SetProperty("HiDrive_AccessToken", Utils.ProtectString("token-1"));
            Assert.True(provider.DoLogin(account));
            Assert.Equal("HiDrive", provider.Name);
        }
    }
}
