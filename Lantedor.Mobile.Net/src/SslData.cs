/*
 * Serializable holder for SSL settings: a set of port numbers, the available certificates and the
 * thumbprint of the selected one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public class SslData
    {
        public IEnumerable<int> Ports { get; private set; }
        public IEnumerable<X509Certificate2> Certificates { get; private set; }
        public string SelectedThumbprint { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public SslData(IEnumerable<int> ports, IEnumerable<X509Certificate2> certificates, string thumbprint)
        {
            // Ports and certificates are required, while the thumbprint may be null; the sequences
            // are kept by reference, so a lazy enumerable is evaluated again each time it is read.
            if (ports == null)
            {
                throw new ArgumentNullException("ports");
            }
            if (certificates == null)
            {
                throw new ArgumentNullException("certificates");
            }
            Ports = ports;
            Certificates = certificates;
            SelectedThumbprint = thumbprint;
        }
    }
}
