/*
 * Combines the Android trust manager and hostname verifier with a self-signed certificate policy.
 * The trusted and last-invalid certificates are stored on the trust manager, so these properties
 * and the trust manager share the same state. The overload taking a .NET certificate accepts one
 * with no policy errors directly. Otherwise it falls back, like the host overload, to
 * HandleCertificateIfRequired. That method accepts a certificate already in the persistent store,
 * or a valid self-signed one the handler agrees to. Both overloads record the outcome in
 * CurrentTrustedCertificate.
 */
using System;

using Lantedor.Mobile.Core.Android.Http.Certificates;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;

using Javax.Net.Ssl;

namespace Lantedor.ScMobile.Android.Core.Common.Http
{
    public class ScMobileAndroidSslValidator : IAndroidSslValidator
    {
        #region Construction

        public ScMobileAndroidSslValidator()
        {
        }
        
        #endregion

        #region Members

        /// <summary>
        /// Static, so the store lookup and the handler's answer are serialised across every
        /// instance; a validation waits while another is being answered.
        /// </summary>
        private static readonly object m_lock = new object();

        private readonly ScMobileAndroidHostnameVerifier m_hostNameVerifier = new ScMobileAndroidHostnameVerifier();
        private readonly ScMobileAndroidX509TrustManager m_trustManager = new ScMobileAndroidX509TrustManager();

        #endregion

        #region Interface

        /// <summary>
        /// Forwards to the trust manager, so a value set by CheckServerTrusted is visible here and
        /// vice versa.
        /// </summary>
        public ICertificate CurrentTrustedCertificate
        {
            get
            {
                return m_trustManager.CurrentTrustedCertificate;
            }
            set
            {
                m_trustManager.CurrentTrustedCertificate = value;
            }
        }

        public ICertificate LastInvalidCertificate
        {
            get
            {
                return m_trustManager.LastInvalidCertificate;
            }
            set
            {
                m_trustManager.LastInvalidCertificate = value;
            }
        }

        public IHostnameVerifier HostnameVerifier
        {
            get { return m_hostNameVerifier; }
        }

        /// <summary>
        /// May be null; then unstored self-signed certificates are refused and
        /// HandleRejectedCertificate does nothing.
        /// </summary>
        public IExceptionCertificateHandler CertificateHandler
        {
            get;
            set;
        }    
    
        public IX509TrustManager TrustManager
        {
            get { return m_trustManager; }
        }
        #endregion

        #region Methods

#pragma warning disable 0219

        public static bool HandleCertificateIfRequired(
            ISelfSignedCertificateManager manager, 
            IExceptionCertificateHandler handler, 
            string host, 
            ICertificate cert)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            if (cert == null)
            {
                throw new ArgumentNullException("cert");
            }

            lock (m_lock)
            {
                // A store hit is accepted without consulting the handler or the self-signed check.
                if (manager.IsInPersistentStore(host, cert))
                {
                    // We accept certificates that are already in the persitent store
                    return true;
                }
                else if (manager.IsValidSelfSignedCertificate(cert) && handler != null)
                {
                    // We accept self-signed certificates that are not in the store
                    // but which signature passed a second check. The flag NotTimeValid
                    // is ignored.
                    //
                    // Other possible errors on the certificate are not ignored. 

                    // Its up to a handler to choose what to do with this certificate.
                    // This could be to ask the user, or just to refuse it all together.
                    var acceptStatus = handler.HandleSelfSignedCertificate(cert);
                    // Only Always and Session accept the certificate and persist it with its
                    // accept status; any other answer refuses it without storing it.
                    switch (acceptStatus)
                    {
                        case AcceptSelfSignedCertificate.Always:
                        case AcceptSelfSignedCertificate.Session:
                            manager.AddUpdateAcceptedCertificate(host, cert, acceptStatus, true);
                            return true;

                        default:
                            return false;
                    }
                }

            }

            // Reached when the certificate is neither stored nor a valid self-signed one, or when
            // no handler is set.
            return false;
        }

#pragma warning restore 0219

        public void AddStrictlyVerifiedHostname(string hostname)
        {
            m_hostNameVerifier.AddStrictlyVerifiedHostname(hostname);
        }
        
        public void HandleRejectedCertificate(string hostname)
        {
            if (CertificateHandler != null)
            {
                CertificateHandler.HandleRejectedCertificate(hostname, LastInvalidCertificate);
            }
        }

        public bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            if (chain == null)
            {
                throw new ArgumentNullException("chain");
            }

            // Wrapped before the error check so both the direct-accept path and the host-based
            // path use the same ICertificate; the chain is only checked for null.
            var value = new Lantedor.Mobile.Core.Android.Http.Certificate(new X509Certificate2(certificate));
            // With no reported policy errors the certificate is accepted without applying the
            // self-signed policy.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                CurrentTrustedCertificate = value;
                return true;
            }

            // The host is taken from a string sender or from an HttpWebRequest's address; any
            // other sender type throws ArgumentException.
            string host = sender as string;
            if (host == null)
            {
                var webRequest = sender as HttpWebRequest;
                if (webRequest != null)
                {
                    host = webRequest.Address.Host;
                }
                else
                {
                    throw new ArgumentException(string.Format("Parameter of an unexpected type: {0}", sender.GetType().ToString()), "sender");
                }
            }

            return this.OnValidateCertificate(host, value);
        }

        /// <summary>
        /// Resolves the manager on every call and overwrites CurrentTrustedCertificate either way,
        /// clearing it on refusal.
        /// </summary>
        public bool OnValidateCertificate(string host, ICertificate cert)
        {
            // Fetch instance of the manager
            var manager = DependencyResolver.Container.Resolve<ISelfSignedCertificateManager>();

            // Check if it is in the persistent store, otherwise display that there is an error with the connection
            if (HandleCertificateIfRequired(manager, CertificateHandler, host, cert))
            {
                CurrentTrustedCertificate = cert;
                return true;
            }

            CurrentTrustedCertificate = null;
            return false;
        }
    }
    #endregion
}
