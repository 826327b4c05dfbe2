namespace Renci.SshNet
{
    /// <summary>
    /// One of the authentication methods returned a result
    /// </summary>
    public enum AuthenticationResult
    {
        /// <summary>
        /// Successfull authentication
        /// </summary>
        Success = 0,

        /// <summary>
        /// Partial success authentication
        /// </summary>
        PartialSuccess = 1,

        /// <summary>
        /// Failed authentication
        /// </summary>
        Failure = 2
    }
}
