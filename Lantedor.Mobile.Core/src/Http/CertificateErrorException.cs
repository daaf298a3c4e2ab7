using System;

namespace Lantedor.Mobile.Core.Http
{
    /// <summary>
    /// A request failed on the server's certificate; Code tells why.
    /// </summary>
    public class CertificateErrorException : HttpException
    {
        public CertificateErrorExceptionCode Code { get; private set; }

        public CertificateErrorException(CertificateErrorExceptionCode code, string message, Exception e)
            : base(message, e)
        {
            Code = code;
        }
    }
}
