/*
 * Declares a serializable, data-free action message typed with SslData and Exception, which logs
 * itself as the fixed LogStringFormat text.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public sealed class GetSslDataAction : ActionMessage<SslData, Exception>
    {
        internal const string LogStringFormat = "GetCertificationsAction";
        
        protected override string ToLogString()
        {
            // The format string holds no placeholders, so the result is that text unchanged.
            return string.Format(CultureInfo.InvariantCulture, LogStringFormat);
        }
    }
}
