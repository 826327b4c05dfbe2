namespace Renci.SshNet.Messages.Connection
{
    /// <summary>
    /// Represents the name of the global request
    /// </summary>
    public enum GlobalRequestName
    {
        /// <summary>
        /// tcpip-forward
        /// </summary>
        TcpIpForward = 0,
        /// <summary>
        /// cancel-tcpip-forward
        /// </summary>
        CancelTcpIpForward = 1
    }
}
