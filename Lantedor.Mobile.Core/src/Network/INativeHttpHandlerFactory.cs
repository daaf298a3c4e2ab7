/*
 * Fluent builder for an HttpMessageHandler. Setting the certificate validation callback returns
 * the factory itself, so the call can be chained before Create.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.Mobile.Core.Network
{
    public interface INativeHttpHandlerFactory
    {
        /// <summary>
        /// The callback gets the sender, certificate, chain and policy errors, and its bool result
        /// decides whether the server certificate is accepted.
        /// </summary>
        INativeHttpHandlerFactory WithServerCertificateValidationCallback(Func<object, X509Certificate2, X509Chain, SslPolicyErrors, bool> serverCertificateValidationCallback);

        HttpMessageHandler Create();
    }
}
