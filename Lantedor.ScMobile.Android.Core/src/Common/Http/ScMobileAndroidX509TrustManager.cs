using System;

using Android.Runtime;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;

using Javax.Net.Ssl;
using Java.Security;
using Java.Security.Cert;

namespace Lantedor.ScMobile.Android.Core.Common.Http
{
    public class ScMobileAndroidX509TrustManager : Java.Lang.Object, IX509TrustManager
    {
        #region Construction

        public ScMobileAndroidX509TrustManager()
        {
            // Get the KeyStore in order to be loaded by the TrustManagerFactory
            KeyStore.GetInstance(KeyStore.DefaultType);
            // Init with a null KeyStore makes the factory use the platform's default trust store.
            var factory = TrustManagerFactory.GetInstance(TrustManagerFactory.DefaultAlgorithm);
            factory.Init((KeyStore)null);
            var trustManagers = factory.GetTrustManagers();
            m_defaultTrustManager = null;

            // Look for the default trust manager
            foreach (var trustManager in trustManagers)
            {
                try
                {
                    m_defaultTrustManager = trustManager.JavaCast<IX509TrustManager>();
                    if (m_defaultTrustManager != null)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    m_defaultTrustManager = null;
                }
            }

            // Without a default manager no server chain could be checked, so construction fails
            // instead.
            if (m_defaultTrustManager == null)
            {
                throw new TypeLoadException("Could not find the default IX509TrustManager for Java");
            }            
        }

        #endregion

        #region Members

        private readonly IX509TrustManager m_defaultTrustManager;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the latest certificate that was not valid (was not trusted).
        /// </summary>
        public ICertificate LastInvalidCertificate { get; set; }

        /// <summary>
        /// Gets or sets a valid server certificate.
        /// </summary>
        public ICertificate CurrentTrustedCertificate { get; set; }

        #endregion

        #region IX509TrustManager implementation

        public void CheckClientTrusted(Java.Security.Cert.X509Certificate[] chain, string authType)
        {
            // We are not using client certificate, so nothing to be done here
        }

        /// <summary>
        /// The chain is validated by the OS first. A self-signed leaf that the OS rejects is not
        /// refused here. It falls through and is recorded as the trusted certificate.
        /// </summary>
        public void CheckServerTrusted(Java.Security.Cert.X509Certificate[] chain, string authType)
        {
            // Chain should never be null
            if (chain == null)
            {
                throw new Java.Lang.IllegalArgumentException();
            }

            // There should be at least one certificate in the chain
            if (chain.Length == 0)
            {
                throw new Java.Lang.IllegalArgumentException();
            }

            // Fetch the first certificate available in the chain
            var cert = new Lantedor.Mobile.Core.Android.Http.Certificate(chain[0]);
            try
            {
                // Apply the normal OS validation on this certificate
                m_defaultTrustManager.CheckServerTrusted(chain, authType);
            }
            catch (Exception ex)
            {
                if (!cert.IsSelfSigned())
                {
                    // We have refused this certificate, because the OS refused to accept it
                    // We our own mechanism to validate the self signed certificates
                    LastInvalidCertificate = cert;
                    CurrentTrustedCertificate = null;
                    // Reading FriendlyName may throw, and logging must still succeed, so the
                    // placeholder is kept in that case.
                    var fieldName = "unknown";
                    try
                    {
                        fieldName = cert.FriendlyName;
                    }
                    catch
                    {
                        // Ignore just keep the "unknown" string
                    }
                    // Note the placeholder order: {1} is the friendly name and {0} the exception
                    // text.
                    Logger.TraceError("Refusing X509 certificate presented by the server. Certificate's friendly name: {1}. Error details: {0}", ex.ToString(), fieldName);
                    throw new Java.Security.Cert.CertificateException();
                }
            }

            // If we reached this point, it means we have accepted this certificate
            // Either it was a normal certificate, or we have already accepted it using our own
            // self signed certificate mechanism
            LastInvalidCertificate = null;
            CurrentTrustedCertificate = cert;
        }

        public Java.Security.Cert.X509Certificate[] GetAcceptedIssuers()
        {
            // An empty array means no issuers are advertised as accepted.
            return new Java.Security.Cert.X509Certificate[] { };
        }        
        #endregion
    }
}
