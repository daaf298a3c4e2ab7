/*
 * Codes for certificate or secure-connection failures, including a first attempt against a
 * self-signed certificate.
 */
namespace Lantedor.Mobile.Core.Http
{
    public enum CertificateErrorExceptionCode
    {
        WrongProtocol,
        InvalidCertificate,
        CertificateNotVerified,
        InvalidOrUnknownCertificate,
        SecureSocketLayerRecordError,
        FirstAttemptWithSelfSignedCertificate
    }
}
