/*
 * Reports fatal exceptions and forwards data from the most recent crash.
 */
using System;

namespace Lantedor.Mobile.Core.Tracking
{
    public interface ICrashReporter
    {
        void ReportFatalException (Exception ex);
        void ReportLatestCrash (CrashData crashData);
    }
}
