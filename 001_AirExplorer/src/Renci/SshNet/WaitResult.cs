/*
 * Wait outcomes start at 1, so default(WaitResult), which is 0, matches none of them.
 */
namespace Renci.SshNet
{
    internal enum WaitResult
    {
        Success = 1,
        TimedOut = 2,
        Disconnected = 3,
        Failed = 4
    }
}
