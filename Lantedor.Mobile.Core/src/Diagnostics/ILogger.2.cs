/*
 * Logging contract with one method per severity. The message overloads take trailing arguments,
 * and warning and error can also take an exception directly.
 */
using System;

namespace Lantedor.Mobile.Core.Diagnostics
{
    public interface ILogger
    {
        void TraceDebug( string message, params object[] arguments );
        void TraceInformation( string message, params object[] arguments );
        void TraceWarning( string message, params object[] arguments );
        void TraceWarning(Exception ex);
        void TraceError( string message, params object[] arguments );
        void TraceError(Exception ex);
    }
}
