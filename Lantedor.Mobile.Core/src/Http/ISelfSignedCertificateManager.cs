/*
 * Contract for remembering which self-signed certificates each host has accepted, once or always,
 * and for checking whether a certificate counts as self-signed.
 */
namespace Lantedor.Mobile.Core.Http
{
    public interface ISelfSignedCertificateManager
    {
        void AddUpdateAcceptedCertificate (string hostname, ICertificate certificate, AcceptSelfSignedCertificate acceptType, bool ensureCertificateIsSelfSigned = true);
        bool IsInPersistentStore(string hostname, ICertificate certificate);
        void RemoveAllAcceptedCertificates(string hostname);
        void RemoveAllOnceAcceptedCertificates();
        bool IsValidSelfSignedCertificate(ICertificate certificate);
    }
}
