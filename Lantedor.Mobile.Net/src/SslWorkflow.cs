/*
 * Manages SSL for the listening ports. It works out which ports need a certificate, binds the
 * configured certificate (found by thumbprint in the local machine personal store) to each one,
 * and reports the outcome as Ssl health data. Initialize reads four configurations and subscribes
 * their change ports, and Activate fetches the health port and registers the handlers. Start must
 * run after both, because it creates the retry timer and runs the first binding pass. Each
 * configuration change reruns UpdateBindings, which also records the SSL port set that certificate
 * queries return. If the thumbprint is not in the store, a one-minute timer polls until it
 * appears.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Net.Http;

#endregion

namespace Lantedor.Mobile.Net
{
    public class SslWorkflow : WorkflowBase
    {
        /// <summary>
        /// Supplied through the internal constructor so tests can replace certificate generation;
        /// otherwise the default generator is used.
        /// </summary>
        private readonly ISslCertificateGenerator m_sslCertificateGenerator;

        /// <summary>
        /// Callers post here to request a new self-signed certificate;
        /// OnCreateSelfSignedCertificateAction answers each request with the certificate or a
        /// failure.
        /// </summary>
        private readonly MessagePort<CreateSelfSignedCertificateAction> m_createSelfSignedCertificatePort = new MessagePort<CreateSelfSignedCertificateAction>();

        /// <summary>
        /// Requests for the server-capable certificates in the store, together with the current SSL
        /// ports and the configured thumbprint.
        /// </summary>
        private readonly MessagePort<GetSslDataAction> m_getCertificatesPort = new MessagePort<GetSslDataAction>();

        /// <summary>
        /// Serializes UpdateBindings with the timer callback, which runs on a thread-pool thread.
        /// The C# lock is reentrant, so the callback may call UpdateBindings while already holding
        /// it.
        /// </summary>
        private readonly Object m_lock = new Object();

        private readonly MessagePort<RestApiConfiguration> m_restApiConfigChangedPort = new MessagePort<RestApiConfiguration>();

        private readonly MessagePort<SslCertificatesConfiguration> m_sslConfigChangedPort = new MessagePort<SslCertificatesConfiguration>();

        private readonly MessagePort<WebServerConfiguration> m_webServerConfigChangedPort = new MessagePort<WebServerConfiguration>();

        private readonly MessagePort<WebClientConfiguration> m_webClientConfigChangedPort = new MessagePort<WebClientConfiguration>();

        private RestApiConfiguration m_restApiConfiguration;

        private SslCertificatesConfiguration m_sslConfig;

        /// <summary>
        /// Ports that needed SSL in the latest binding pass. It is null until the first pass and is
        /// replaced by a new set each time rather than modified in place.
        /// </summary>
        private IEnumerable<Int32> m_sslPorts;

        /// <summary>
        /// Assigned in Activate; every health post goes through it, so no binding pass may run
        /// before Activate.
        /// </summary>
        private MessagePort<UpdateHealthMonitor> m_updateHealthMonitorPort;

        private WebServerConfiguration m_webServerConfiguration;

        private WebClientConfiguration m_webClientConfiguration;

        /// <summary>
        /// Created disabled in Start. It is armed only when the configured certificate is missing
        /// from the store and disarmed once the certificate is found.
        /// </summary>
        private Timer m_findCertificateTimer;
        
        /// <summary>
        /// When set, each handler posts its input here as its last step, including on timeout,
        /// failure and unchanged-configuration paths, so tests can wait for processing to finish.
        /// </summary>
        internal MessagePort<Object> UnitTestNotificationPort { get; set; }

        #region IWorkflow Members

        public SslWorkflow()
            : this(null)
        {
        }

        /// <summary>
        /// A null argument falls back to the default generator; the public constructor always
        /// passes null.
        /// </summary>
        internal SslWorkflow(ISslCertificateGenerator sslCertificateGenerator)
            : base("SslWorkflow")
        {
            m_sslCertificateGenerator = sslCertificateGenerator ?? new SslCertificateGenerator();
        }

        private void OnCreateSelfSignedCertificateAction(CreateSelfSignedCertificateAction action)
        {
            // A timed-out action gets no result and no failure; only the test port hears about it.
            if (action.Timeout)
            {
                Logger.TraceError("Timeout on Create Self Signed Certificate Action");
                if (UnitTestNotificationPort != null)
                    UnitTestNotificationPort.Post(action);
                return;
            }

            X509Store store = null;

            try
            {
                Logger.TraceInformation("GenerateSelfSignedCertificate starting " + DateTime.Now);
                // The validity start is one day back, so the certificate is already valid today at
                // any time of day.
                X509Certificate2 certificate = m_sslCertificateGenerator.GenerateSelfSignedCertificate("CN=Lantedor Mobile Test Certificate",
                                                                                                        DateTime.Today.AddDays(-1),
                                                                                                        new DateTime(2050, 1, 1));
                Logger.TraceInformation("GenerateSelfSignedCertificate done " + DateTime.Now);
                // The certificate goes into the same LocalMachine personal store that
                // OnGetCertificatesAction lists and BindCertificateToPort searches, so it can be
                // selected by thumbprint afterwards.
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                // The result is posted only after the store add succeeds. An exception from
                // generating, opening or adding is turned into PostFailure instead.
                action.PostResult(certificate);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex, "Error Generation self-signed certificate");
                action.PostFailure(ex);
            }
            finally
            {
                // store is still null if generation threw before the store was created.
                if (store != null)
                    store.Close();
            }

            if (UnitTestNotificationPort != null)
                UnitTestNotificationPort.Post(action);
        }

        private void OnGetCertificatesAction(GetSslDataAction action)
        {
            if (action.Timeout)
            {
                Logger.TraceError("Timeout on " + action);
                if (UnitTestNotificationPort != null)
                    UnitTestNotificationPort.Post(action);
                return;
            }

            // The store is opened read-only and closed in finally, whether or not listing
            // succeeds.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);

                var serverCertificates = new List<X509Certificate2>();

                // The store contents are copied into a list before filtering.
                foreach (var certificate in store.Certificates
                                                 .Cast<X509Certificate2>()
                                                 .ToList())
                {
                    // Only certificates that can serve as TLS server certificates are offered.
                    // Certificates without an enhanced key usage extension are left out.
                    if (HasServerAuthenticationKeyUsage(certificate.Extensions))
                        serverCertificates.Add(certificate);
                }

                // m_sslPorts is still null here if no binding pass has run yet.
                var sslData = new SslData(m_sslPorts, serverCertificates, m_sslConfig.CertificateThumbprint);
                action.PostResult(sslData);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex, "Error opening certificate store and loading certificates");
                action.PostFailure(ex);
            }
            finally
            {
                store.Close();
            }

            if (UnitTestNotificationPort != null)
                UnitTestNotificationPort.Post(action);
        }

        /// <summary>
        /// Returns true at the first enhanced key usage entry equal to the server authentication
        /// OID. A null collection, no enhanced key usage extension, or no matching entry all give
        /// false.
        /// </summary>
        internal static Boolean HasServerAuthenticationKeyUsage(X509ExtensionCollection extensions)
        {
            if (extensions == null)
                return false;

            foreach (var extension  in extensions)
            {
                var enhKeyUse = extension as X509EnhancedKeyUsageExtension;
                if (enhKeyUse != null)
                {
                    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa379131(v=vs.85).aspx
                    foreach (var enhancedKeyUsage in enhKeyUse.EnhancedKeyUsages)
                    {
                        const string serverAuthenticationOid = "1.3.6.1.5.5.7.3.1";

                        if (enhancedKeyUsage.Value == serverAuthenticationOid)
                            return true;
                    }
                }
            }
            return false;
        }
        
        private void OnRestApiConfigurationChanged(RestApiConfiguration newConfig)
        {
            m_restApiConfiguration = newConfig;
            UpdateBindings();

            if (UnitTestNotificationPort != null)
                UnitTestNotificationPort.Post(newConfig);
        }

        private void OnSslConfigurationChanged(SslCertificatesConfiguration newConfig)
        {
            // Only a thumbprint change is applied. A new configuration with the same thumbprint
            // leaves m_sslConfig and the bindings unchanged, but the test port is still notified.
            if (newConfig.CertificateThumbprint != m_sslConfig.CertificateThumbprint)
            {
                m_sslConfig = newConfig;
                UpdateBindings();
            }

            if (UnitTestNotificationPort != null)
                UnitTestNotificationPort.Post(newConfig);
        }

        private void OnWebServerConfigurationChanged(WebServerConfiguration newConfig)
        {
            m_webServerConfiguration = newConfig;
            UpdateBindings();

            if (UnitTestNotificationPort != null)
                UnitTestNotificationPort.Post(newConfig);
        }

        private void OnWebClientConfigurationChanged(WebClientConfiguration newConfig)
        {
            m_webClientConfiguration = newConfig;
            UpdateBindings();

            if (UnitTestNotificationPort != null)
                UnitTestNotificationPort.Post(newConfig);
        }
        
        /// <summary>
        /// The configuration and certificate-creation handlers are registered through
        /// ActivateExclusiveHandlers. Certificate listing, which only reads state, goes through
        /// ActivateHandlers.
        /// </summary>
        public override void Activate(IPortManager ports)
        {
            // Active Monitor Ports
            m_updateHealthMonitorPort = ports.Get<UpdateHealthMonitor>();

            // Activate Exclusives groups
            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                                                        MessageHandler.Set(m_createSelfSignedCertificatePort, OnCreateSelfSignedCertificateAction),
                                                        MessageHandler.Set(m_sslConfigChangedPort, OnSslConfigurationChanged),
                                                        MessageHandler.Set(m_webServerConfigChangedPort, OnWebServerConfigurationChanged),
                                                        MessageHandler.Set(m_restApiConfigChangedPort, OnRestApiConfigurationChanged),
                                                        MessageHandler.Set(m_webClientConfigChangedPort, OnWebClientConfigurationChanged));

            // Activate regular groups
            MessageDispatcher.ActivateHandlers(ports.Queue,
                                               MessageHandler.Set(m_getCertificatesPort, OnGetCertificatesAction));
        }

        /// <summary>
        /// Each GetAndRegister call returns the current value and subscribes the port to later
        /// changes. UpdateBindings reads the REST API and web client configurations directly, so
        /// both must be set before Start.
        /// </summary>
        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            // Read initial configuration values
            m_sslConfig = config.GetAndRegister(m_sslConfigChangedPort);
            m_webServerConfiguration = config.GetAndRegister(m_webServerConfigChangedPort);
            m_restApiConfiguration = config.GetAndRegister(m_restApiConfigChangedPort);
            m_webClientConfiguration = config.GetAndRegister(m_webClientConfigChangedPort);

            // Add ports
            ports.Add(m_getCertificatesPort);
            ports.Add(m_createSelfSignedCertificatePort);
        }

        public override void Start()
        {
            // A due time of -1 ms creates the timer disabled. It has to exist before
            // UpdateBindings runs, because a missing certificate makes BindCertificateToPort call
            // Change on it.
            m_findCertificateTimer = new Timer(OnFindMissingCertificate, null, TimeSpan.FromMilliseconds(-1), TimeSpan.Zero);
            UpdateBindings();
        }

        public override void Stop()
        {

        }

        #endregion

        #region Privates

        /// <summary>
        /// Looks up the configured certificate and binds it to every local address on the given
        /// port, posting one health update for the result. An empty thumbprint does nothing; a
        /// certificate that is not found arms the retry timer.
        /// </summary>
        private void BindCertificateToPort(Int32 port)
        {
            if (string.IsNullOrEmpty(m_sslConfig.CertificateThumbprint))
            {
                Logger.TraceDebug("No Certificate is selected.");
                return;
            }
            X509Store store = null;
            X509Store storeAuth = null;

            try
            {
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so untrusted or expired matches are found too; trust is
                // checked separately with Verify just below.
                var validCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, m_sslConfig.CertificateThumbprint, false);
                if (validCertificates.Count > 0)
                {
                    var certificate = validCertificates[0];
                    // A certificate that fails verification is still bound if it is self-signed,
                    // after being added to the AuthRoot store. Any other failing certificate is
                    // reported Broken and left unbound.
                    if (!certificate.Verify())
                    {
                        if (certificate.IsSelfSigned())
                        {
                            Logger.TraceInformation("Certificate is not trusted, enforcing trust on this certificate");

                            storeAuth = new X509Store(StoreName.AuthRoot, StoreLocation.LocalMachine);
                            // OpenExistingOnly makes Open throw if the store does not exist; the
                            // catch below then reports an unhandled SSL error.
                            storeAuth.Open(OpenFlags.OpenExistingOnly | OpenFlags.ReadWrite);
                            storeAuth.Add(certificate);
                        }
                        else
                        {
                            m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl, HealthState.Broken, new LanguageResourceInfo((Int32)SharedResource.CertificateNotValid))));
                            return;
                        }
                    }

                    SslHelper.BindCertificate(IPAddress.Any.ToString(), port, certificate.GetCertHash(), StoreName.My);
                    Logger.TraceInformation("Certificate {0} was successfully bound to Port {1}",
                                            certificate.Subject,
                                            port);

                    // After a successful bind, a self-signed certificate is reported as Warning
                    // and any other as Healthy.
                    if (certificate.IsSelfSigned())
                        m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl, HealthState.Warning, new LanguageResourceInfo((Int32)SharedResource.SelfSignedCertificateUsed))));
                    else
                        m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl, HealthState.Healthy)));
                }
                else
                {
                    m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl, HealthState.Broken, new LanguageResourceInfo((Int32)SharedResource.CertificateNotFound))));
                    Logger.TraceWarning("The certificate specified in the config, {0}, could not be found. Make sure it is installed in the right store.",
                                     m_sslConfig.CertificateThumbprint);
                    // The check runs once after one minute and then every minute;
                    // OnFindMissingCertificate disarms the timer when the thumbprint shows up.
                    m_findCertificateTimer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
                }
            }
            catch (Exception ex)
            {
                // Any failure ends as Broken. The retry timer is not armed on this path, so the
                // next attempt waits for a configuration change.
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl, HealthState.Broken, new LanguageResourceInfo((Int32)SharedResource.UnhandledErrorInSslWorkflow))));
                Logger.TraceError(ex, "Error binding certificate");
            }
            finally
            {
                if (store != null)
                    store.Close();

                if (storeAuth != null)
                    storeAuth.Close();
            }
        }

        /// <summary>
        /// Returns true when any of the Monitor, BlackberryOta or AndroidOta folders is present
        /// with UseSsl set. A null configuration or a null folder set gives false.
        /// </summary>
        internal static Boolean BindToVirtualFoldersRequired(WebServerConfiguration config)
        {
            if (config == null)
                return false;

            if (config.VirtualFolders == null)
                return false;

            if ((config.VirtualFolders.Monitor != null) && config.VirtualFolders.Monitor.UseSsl)
                return true;

            if ((config.VirtualFolders.BlackberryOta != null) && config.VirtualFolders.BlackberryOta.UseSsl)
                return true;

            if ((config.VirtualFolders.AndroidOta != null) && config.VirtualFolders.AndroidOta.UseSsl)
                return true;

            return false;
        }

        /// <summary>
        /// Recomputes which ports need SSL and binds the certificate to each of them under m_lock.
        /// It runs from Start, from each configuration change and from the timer once the
        /// certificate appears.
        /// </summary>
        private void UpdateBindings()
        {
            lock (m_lock)
            {
                var sslPorts = new HashSet<Int32>();
                var bindToVirtualFolders = BindToVirtualFoldersRequired(m_webServerConfiguration);
                var sslRequired = m_restApiConfiguration.UseSsl ||
                                  bindToVirtualFolders ||
                                  m_webClientConfiguration.VirtualFolder.UseSsl;

                // With no SSL needed anywhere, health is reported Healthy and the port set is left
                // empty.
                if (!sslRequired)
                {
                    m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl, HealthState.Healthy)));
                }
                else
                {
                    // NotConfigured is posted first, then a Warning if no thumbprint is set, and
                    // then each BindCertificateToPort call posts its own result. A single pass
                    // therefore sends several Ssl updates in that order.
                    m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl, HealthState.NotConfigured)));

                    if (string.IsNullOrEmpty(m_sslConfig.CertificateThumbprint))
                        m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.Ssl,
                                                                                              HealthState.Warning,
                                                                                              new LanguageResourceInfo((Int32)SharedResource.CertificateNotFound))));
                    // Ports are de-duplicated only in the set. With REST on 443 and Monitor on 443
                    // the set holds {443}, but the certificate is bound to 443 twice.
                    if (m_restApiConfiguration.UseSsl)
                    {
                        sslPorts.Add(m_restApiConfiguration.Port);
                        BindCertificateToPort(m_restApiConfiguration.Port);
                    }
                    if (m_webClientConfiguration.VirtualFolder.UseSsl)
                    {
                        sslPorts.Add(m_webClientConfiguration.VirtualFolder.Port);
                        BindCertificateToPort(m_webClientConfiguration.VirtualFolder.Port);
                    }
                    if ((m_webServerConfiguration != null) && (m_webServerConfiguration.VirtualFolders != null))
                    {
                        if ((m_webServerConfiguration.VirtualFolders.Monitor != null) && m_webServerConfiguration.VirtualFolders.Monitor.UseSsl)
                        {
                            sslPorts.Add(m_webServerConfiguration.VirtualFolders.Monitor.Port);
                            BindCertificateToPort(m_webServerConfiguration.VirtualFolders.Monitor.Port);
                        }
                        if ((m_webServerConfiguration.VirtualFolders.BlackberryOta != null) && m_webServerConfiguration.VirtualFolders.BlackberryOta.UseSsl)
                        {
                            sslPorts.Add(m_webServerConfiguration.VirtualFolders.BlackberryOta.Port);
                            BindCertificateToPort(m_webServerConfiguration.VirtualFolders.BlackberryOta.Port);
                        }
                        if ((m_webServerConfiguration.VirtualFolders.AndroidOta != null) && m_webServerConfiguration.VirtualFolders.AndroidOta.UseSsl)
                        {
                            sslPorts.Add(m_webServerConfiguration.VirtualFolders.AndroidOta.Port);
                            BindCertificateToPort(m_webServerConfiguration.VirtualFolders.AndroidOta.Port);
                        }
                    }
                }
                // Replaced even when empty, so certificate queries report no ports once SSL is
                // turned off.
                m_sslPorts = sslPorts;
            }
        }

        /// <summary>
        /// Timer callback. While it holds m_lock it checks whether the missing certificate is now
        /// in the store, and if so it stops polling and reruns the whole binding pass.
        /// </summary>
        private void OnFindMissingCertificate(Object state)
        {
            lock (m_lock)
            {
                if (string.IsNullOrEmpty(m_sslConfig.CertificateThumbprint))
                {
                    Logger.TraceDebug("OnFindMissingCertificate - No Certificate is selected.");
                    return;
                }
                X509Store store = null;

                try
                {
                    store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadOnly);
                    var validCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, m_sslConfig.CertificateThumbprint, false);
                    if (validCertificates.Count > 0)
                    {
                        // The timer is disarmed before rebinding. UpdateBindings then enters
                        // m_lock again on this same thread, which the reentrant lock allows.
                        m_findCertificateTimer.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.Zero);
                        UpdateBindings();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the timer stays armed, so the next tick tries again.
                    Logger.TraceError(ex, "Error looking for certificate");
                }
                finally
                {
                    if (store != null)
                        store.Close();
                }
            }
        }

        #endregion
    }
}
