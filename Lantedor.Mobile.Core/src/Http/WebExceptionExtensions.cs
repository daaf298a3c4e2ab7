/*
 * Reports whether a WebExceptionStatus is the Timeout member by comparing its enum name
 * case-insensitively with "timeout".
 */
using System;
using System.Net;

namespace Lantedor.Mobile.Core.Http
{
    public static class WebExceptionExtensions
    {
        public static bool IsTimeout(this WebExceptionStatus status)
        {
            return status.ToString().ToLowerInvariant().Equals("timeout");
        }
    }
}
