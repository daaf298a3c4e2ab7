/*
 * Accepts a peer certificate for a hostname in two stages. A certificate that is not self-signed
 * and passes the strict OS hostname check is accepted at once. Otherwise, unless the hostname is
 * in the registered set, the container's IAndroidSslValidator decides, and a rejection is recorded
 * on that validator so it can be reported later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Android.Http.Certificates;
using Org.Apache.Http.Conn.Ssl;
using Javax.Net.Ssl;

namespace Lantedor.ScMobile.Android.Core.Common.Http
{
    /// <summary>
    /// This class is used for Mono on Android to avoid the error on untrusted certificates
    /// </summary>
    class ScMobileAndroidHostnameVerifier : Java.Lang.Object, IHostnameVerifier
    {
        #region Constructor
        public ScMobileAndroidHostnameVerifier()
        {
            // This instance will be used to validate a server certificate
            // WHose hostname is correct (that is, we bypass it)
            m_strictHostnameVerifier = new StrictHostnameVerifier();
        }

        #endregion

        private readonly IHostnameVerifier m_strictHostnameVerifier;     

        private IAndroidSslValidator m_sslValidator;

        /// <summary>
        /// Resolved lazily on first access and then cached.
        /// </summary>
        private IAndroidSslValidator SslValidator
        {
            get { return m_sslValidator ?? (m_sslValidator = DependencyResolver.Container.Resolve<IAndroidSslValidator>()); }
        }

        /// <summary>
        /// Lower-cased hostnames for which a failed strict check is final.
        /// </summary>
        private HashSet<string> m_listStrictlyVerifiedHostnames = new HashSet<string>();

        public bool Verify(string hostname, ISSLSession session)
        {            
            try
            {                
                var javaCertificates = session.GetPeerCertificates();
                // A null or empty peer chain is rejected outright, and only the first certificate
                // of the chain is examined.
                if (javaCertificates != null && javaCertificates.Any())
                {
                    // Wrap the certificate as soon as possible
                    var cert = javaCertificates.First();
                    var wrapped = new Lantedor.Mobile.Core.Android.Http.Certificate(cert);

                    // First run the normal OS hostname validation
                    if (!wrapped.IsSelfSigned())
                    {
                        // Self-signed certificates never reach this check, so they always fall
                        // through to the registry check below.
                        if (m_strictHostnameVerifier.Verify(hostname, session))
                        {
                            return true;
                        }
                    }

                    lock (m_listStrictlyVerifiedHostnames)
                    {
                        // Matching ignores case because both sides are lower-cased with the
                        // invariant culture; for example, "MyServer" registered matches
                        // "myserver".
                        if (m_listStrictlyVerifiedHostnames.Contains(hostname.ToLowerInvariant()))
                        {
                            return false;
                        }
                    }

                    // Check hostname
                    var currentHost = session.PeerHost;
                    // The host passed here comes from session.PeerHost, not from the hostname
                    // argument.
                    var isValid = SslValidator.OnValidateCertificate(currentHost, wrapped);

                    if (!isValid)
                    {
                        // The backing field is used directly; the SslValidator getter on the
                        // previous step has already filled it.
                        m_sslValidator.LastInvalidCertificate = wrapped;
                        m_sslValidator.CurrentTrustedCertificate = null;
                    }

                    return isValid;
                }

                return false;
            }
            catch (SSLException ssle)
            {
                // Only SSLException is turned into a rejection; other exceptions leave this
                // method.
                Logger.TraceError(ssle);
                return false;
            }
        }

        public void AddStrictlyVerifiedHostname(string hostname)
        {
            lock (m_listStrictlyVerifiedHostnames)
            {
                m_listStrictlyVerifiedHostnames.Add(hostname.ToLowerInvariant());
            }
        }
    }
}
