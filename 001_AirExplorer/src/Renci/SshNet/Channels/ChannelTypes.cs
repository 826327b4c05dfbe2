/*
 * Kinds of SSH connection channel, numbered from zero in order.
 */
namespace Renci.SshNet.Channels
{
    internal enum ChannelTypes
    {
        Session = 0,
        X11 = 1,
        ForwardedTcpip = 2,
        DirectTcpip = 3
    }
}
