/*
 * Holds a shared logger for this assembly, created once in the static constructor, and a LogInfo
 * switch that is fixed at false.
 */
using Lantedor.Diagnostics;
using Lantedor.Diagnostics.Logging;


namespace Lantedor.Mobile.Net
{
    internal static class GlobalManager
    {
        public static ILogger Logger
        {
            get;
            private set;
        }

        public static bool LogInfo
        {
            get
            {
                // This is a constant, not a setting, so no caller can turn it on at run time.
                return false;
            }
        }

        /// <summary>
        /// Runs once before the first use of the class, so Logger is set before anyone reads it.
        /// </summary>
        static GlobalManager()
        {
            Logger = GlobalLogManager.GetClassLogger(typeof(GlobalManager));
        }
    }
}
