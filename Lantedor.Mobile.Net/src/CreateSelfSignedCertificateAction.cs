/*
 * Declares a serializable action message typed with X509Certificate2 and Exception that carries no
 * data of its own; its only behavior is reporting the fixed LogString text when logged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Net
{
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes")]
    [Serializable]
    public sealed class CreateSelfSignedCertificateAction : ActionMessage<X509Certificate2, Exception>
    {
        internal const string LogString = "CreateSelfSignedCertificateAction";
        
        protected override string ToLogString()
        {
            return LogString;
        }
    }
}
