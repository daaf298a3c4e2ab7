using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// Defines a generator of SSL self-signed x509 certificates.
    /// </summary>
    public interface ISslCertificateGenerator
    {
        /// <summary>
        /// Generates a self-signed ssl certificate.
        /// </summary>
        /// <returns>the self-signed certificate.</returns>
        X509Certificate2 GenerateSelfSignedCertificate(string certificateName, DateTime validFrom, DateTime validUntil);
    }
}
