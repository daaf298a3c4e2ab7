/*
 * Decides whether an X509Certificate2 counts as self-signed by two checks in turn: a Basic
 * Constraints extension that marks the certificate as a certificate authority, then equal Issuer
 * and Subject names. FindExtension supplies the first check by scanning the certificate's
 * extensions for a friendly name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.Mobile.Net
{
    public static class CertificatesExtensions
    {
        /// <summary>
        /// Determines whether the certificate is self-signed.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static bool IsSelfSigned(this X509Certificate2 cert)
        {
            X509Extension basicConstraintsExtension = FindExtension(cert, "Basic Constraints");
            // The extension is found by friendly name and cast to read its CertificateAuthority
            // flag; a certificate without the extension goes straight to the name comparison.
            if (basicConstraintsExtension != null && ((X509BasicConstraintsExtension)basicConstraintsExtension).CertificateAuthority)
                return true; // Warning 1

            // The distinguished names are compared as strings with ordinal equality, so they must
            // match exactly, including case.
            if (cert.Issuer == cert.Subject)
                return true; // Warning 2

            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public static X509Extension FindExtension(X509Certificate2 cert, string friendlyName)
        {
            X509ExtensionCollection extensions = cert.Extensions;
            if (extensions != null)
            {
                for (int i = 0, count = extensions.Count; i < count; i++)
                {
                    X509Extension extension = extensions[i];
                    // The first extension whose OID friendly name matches, ignoring case, is
                    // returned; null comes back when none matches or the collection is null.
                    if (string.Equals(extension.Oid.FriendlyName, friendlyName, System.StringComparison.OrdinalIgnoreCase))
                        return extension;
                }
            }
            return null;
        }
    }
}
