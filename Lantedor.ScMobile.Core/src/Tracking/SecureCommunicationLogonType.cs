namespace Lantedor.ScMobile.Core.Tracking
{
    /// <summary>
    /// This enum specifies the type of secure communication logon used to logon. (HTTP, HTTPS with public certificate, HTTPS with self signed certificate)
    /// </summary>
    public enum SecureCommunicationLogonType
    {
        /// <summary>
        /// Specifies unsecure logon.
        /// </summary>
        Unsecure = 0x00,

        /// <summary>
        /// Specifies secure logon with public certificate.
        /// </summary>
        Secure = 0x01,

        /// <summary>
        /// Specifies secure logon with self signed certificate.
        /// </summary>
        SecureSelfSigned = 0x02,
    }
}
