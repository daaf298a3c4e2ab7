/*
 * Tracks per-host acceptance of self-signed certificates. It can check persisted entries, clear
 * one host's entries, or clear every once-accepted entry together.
 */
namespace Lantedor.Mobile.Core.Http
{
    public interface ISelfSignedCertificateManager
    {
        /// <summary>
        /// The flag defaults to true unless the caller passes false.
        /// </summary>
        void AddUpdateAcceptedCertificate(string hostname, ICertificate certificate, AcceptSelfSignedCertificate acceptedType, bool ensureCertificateIsSelfSigned = true);
        bool IsInPersistentStore(string hostname, ICertificate certificate);

        bool IsValidSelfSignedCertificate(ICertificate certificate);

        void RemoveAllAcceptedCertificates(string hostname);
        void RemoveAllOnceAcceptedCertificates();
    }
}
