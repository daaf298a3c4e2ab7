namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Progress status while connecting to server.
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary> Initial status when contacting server</summary>
        ContactingServer,

        /// <summary> Checking server version, for example</summary>
        ValidatingCredentials,

        /// <summary> Login successful</summary>
        Successful,

        /// <summary> Login failed</summary>
        Failed,

        /// <summary> User cancelled operation</summary>
        Cancelled
    }
}
