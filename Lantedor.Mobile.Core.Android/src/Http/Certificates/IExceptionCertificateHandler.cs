using System.Security.Cryptography.X509Certificates;
using Lantedor.Mobile.Core.Http;

namespace Lantedor.Mobile.Core.Android.Http.Certificates
{
    /// <summary>
    /// Interface that can be used to handle excepted certificates
    /// </summary>
    public interface IExceptionCertificateHandler
    {
        /// <summary>
        /// Implement this method if you wish to handle scenario allowing connection to self-signed certificates
        /// </summary>
        /// <param name="certificate">Intended certificate</param>
        /// <returns>True or false depending if you want to act upon this self-signed certificate case</returns>
        AcceptSelfSignedCertificate HandleSelfSignedCertificate(ICertificate certificate);

        /// <summary>
        /// Handles certificate rejected scenario.
        /// </summary>
        /// <param name="requestedHostname">Hostname</param>
        /// <param name="rejectedCertificate">Rejectec certificate</param>
        void HandleRejectedCertificate(string requestedHostname, ICertificate rejectedCertificate);
    }
}
