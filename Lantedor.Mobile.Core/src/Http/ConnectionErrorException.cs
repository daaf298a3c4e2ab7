/*
 * Exception type for connection failures, wrapping an inner exception with a message.
 */
using System;

namespace Lantedor.Mobile.Core.Http
{
    public class ConnectionErrorException : HttpException
    {
        public ConnectionErrorException(string message, Exception e)
            : base(message, e)
        { }
    }
}
