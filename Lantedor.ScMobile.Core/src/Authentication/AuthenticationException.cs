/*
 * Exception type that carries only a message, which is passed to the base Exception.
 */
using System;

namespace Lantedor.ScMobile.Core.Authentication
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message)
            : base(message)
        {
        }
    }
}
