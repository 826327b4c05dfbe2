namespace Renci.SshNet
{
    /// <summary>
    /// Defines what proxy type we are using
    /// </summary>
    public enum ProxyTypes
    {
        /// <summary>
        /// No Proxy
        /// </summary>
        None = 0,
        /// <summary>
        /// Uses Socks4(a) proxy
        /// </summary>
        Socks4 = 1,
        /// <summary>
        /// Uses Socks5 proxy
        /// </summary>
        Socks5 = 2,
        /// <summary>
        ///  Uses http proxy
        /// </summary>
        Http = 3
    }
}
