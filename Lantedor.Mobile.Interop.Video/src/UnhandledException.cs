using System;
using Lantedor.Diagnostics.Logging;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Reports an exception thrown by a callback run on the thread pool, where nobody can catch it.
    /// </summary>
    internal static class UnhandledException
    {
        public static void OnUnhandledException(Exception ex)
        {
            GlobalLogManager.GetClassLogger(typeof(UnhandledException)).TraceError(ex, "Unhandled exception in a frame queue callback");
        }
    }
}
