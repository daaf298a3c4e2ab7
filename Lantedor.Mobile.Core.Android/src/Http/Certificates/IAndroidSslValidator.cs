using System;
using Lantedor.Mobile.Core.Http;
using Java.Net;
using Javax.Net.Ssl;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Lantedor.Mobile.Core.Android.Http.Certificates
{
    /// <summary>
    /// Interface defining a Android specific SSL validator.
    /// </summary>
    public interface IAndroidSslValidator
    {
        /// <summary>
        /// Gets or sets the last invalid certificate
        /// </summary>
        ICertificate LastInvalidCertificate { get; set; }

        /// <summary>
        /// Get the underlying Android trust manager
        /// </summary>
        IX509TrustManager TrustManager { get; }

        /// <summary>
        /// Get the underlying hostname verifier to use with the Android HttpHandler
        /// </summary>
        IHostnameVerifier HostnameVerifier { get; }

        /// <summary>
        /// Gets or sets the certificate handler
        /// </summary>
        IExceptionCertificateHandler CertificateHandler { get; set; }
        
        /// <summary>
        /// Allows to specify a custom certificate to be trusted
        /// </summary>
        ICertificate CurrentTrustedCertificate { get; set; }

        /// <summary>
        /// Handles certificate rejected scenario.
        /// </summary>
        /// <param name="hostname">Hostname</param>
        void HandleRejectedCertificate(string hostname);

        /// <summary>
        /// Callback to validate a received server certificate
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="certificate">Certificate to validate</param>
        /// <param name="chain">Certificate chain</param>
        /// <param name="sslPolicyErrors">SSL errors</param>
        /// <returns>True if valid, false otherwise</returns>
        bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);

        /// <summary>
        /// Method to validate a ICertificate instance
        /// </summary>
        /// <param name="host">Host to validate for</param>
        /// <param name="cert">Certificate instance to validate</param>
        /// <returns>True if the validation is sucessful</returns>
        bool OnValidateCertificate(String host, ICertificate cert);
    }
}
