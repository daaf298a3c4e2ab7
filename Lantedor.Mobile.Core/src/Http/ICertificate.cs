/*
 * Platform-neutral view of a certificate's fields plus a self-signed check;
 * IssuedForCertificateAuthority is nullable, so callers must handle a missing value.
 */
using System;

namespace Lantedor.Mobile.Core.Http
{
    public interface ICertificate
    {
        string Issuer { get; }
        byte[] SerialNumber { get; }
        string Subject { get; }
        DateTimeOffset ValidFrom { get; }
        DateTimeOffset ValidTo { get; }
        string FriendlyName { get; }
        bool? IssuedForCertificateAuthority { get; }
        byte[] Thumbprint { get; }

        bool IsSelfSigned();
    }
}
