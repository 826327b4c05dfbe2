/*
 * Reasons a channel open is refused, as unsigned SSH protocol codes 1 to 4.
 */
namespace Renci.SshNet.Messages.Connection
{
    internal enum ChannelOpenFailureReasons : uint
    {
        AdministativelyProhibited = 1,
        ConnectFailed = 2,
        UnknownChannelType = 3,
        ResourceShortage = 4
    }
}
