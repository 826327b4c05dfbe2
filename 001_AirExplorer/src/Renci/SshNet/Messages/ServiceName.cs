namespace Renci.SshNet.Messages
{
    /// <summary>
    /// Specifies the name of the requested service
    /// </summary>
    public enum ServiceName
    {
        /// <summary>
        /// ssh-userauth
        /// </summary>
        UserAuthentication = 0,
        /// <summary>
        /// ssh-connection
        /// </summary>
        Connection = 1
    }
}
