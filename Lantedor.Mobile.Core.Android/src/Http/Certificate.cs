/*
 * Wraps an X.509 certificate, taken from either Android's Java API or .NET's X509Certificate2, as
 * a read-only ICertificate. Both constructors lead into Import, which copies the issuer, subject,
 * serial number, hash, validity dates and CA flag once. Every setter is private, so these values
 * do not change afterwards, and IsSelfSigned works only from the copies.
 */
using Lantedor.Mobile.Core.Http;
using System;
using System.Security.Cryptography.X509Certificates;
using Java.Security.Cert;
using J = Java.Security.Cert;

namespace Lantedor.Mobile.Core.Android.Http
{
    using AndroidCertificate = global::Java.Security.Cert.Certificate;

    public class Certificate : ICertificate
    {
        public Certificate( AndroidCertificate certificate )
        {
            if( certificate == null )
                throw new ArgumentNullException( nameof( certificate ) );

            // Only Java X509 certificates are accepted; GetEncoded yields their DER bytes, which
            // X509Certificate2 can load directly.
            if ( !( certificate is J.X509Certificate ) )
                throw new ArgumentException( "unsupported certificate type", nameof( certificate ) );

            var bytes = certificate.GetEncoded();
            Import( new X509Certificate2( bytes ) );
        }

        public Certificate( X509Certificate2 certificate )
        {
            if( certificate == null )
                throw new ArgumentNullException( nameof( certificate ) );

            Import( certificate );
        }

        public string FriendlyName { get; private set; }
        public bool? IssuedForCertificateAuthority { get; private set; }
        public string Issuer { get; private set; }
        public byte[] SerialNumber { get; private set; }
        public string Subject { get; private set; }
        public byte[] Thumbprint { get; private set; }
        public DateTimeOffset ValidFrom { get; private set; }
        public DateTimeOffset ValidTo { get; private set; }

        public bool IsSelfSigned()
        {
            // Have the property IssuedForCertificateAuthority been set using the X509BasicConstraintsExtension class
            if( IssuedForCertificateAuthority.HasValue )
            {
                if( IssuedForCertificateAuthority.Value )
                {
                    return true;
                }
            }
            // Falls back to a case-insensitive comparison of the distinguished names, so "CN=Root"
            // and "cn=root" count as the same; a CA flag of true has already returned true before
            // this point.
            return Issuer.ToLowerInvariant().Equals( Subject.ToLowerInvariant() );
        }

        private void Import( X509Certificate2 certificate )
        {
            // Rejecting a certificate without an issuer or subject keeps IsSelfSigned from calling
            // ToLowerInvariant on null or comparing empty names.
            if ( string.IsNullOrEmpty( certificate.Issuer ) || string.IsNullOrEmpty( certificate.Subject ))
                throw new ArgumentException( "Certificate - The certificate is invalid, it does not have an Issuer or Subject");

            FriendlyName = certificate.FriendlyName;
            Issuer = certificate.Issuer;
            SerialNumber = certificate.GetSerialNumber();
            Subject = certificate.Subject;
            Thumbprint = certificate.GetCertHash();
            // Both dates go through their string forms: X509Certificate2 formats them in local
            // time, and DateTimeOffset.Parse reads them back with the current culture and the
            // local offset.
            ValidFrom = DateTimeOffset.Parse( certificate.GetEffectiveDateString() );
            ValidTo = DateTimeOffset.Parse( certificate.GetExpirationDateString() );
            // Stays null when the certificate has no usable Basic Constraints extension, which
            // makes IsSelfSigned fall back to the name comparison.
            IssuedForCertificateAuthority = certificate.IsCertificateAuthority();
        }
    }
}
