namespace Lantedor.Mobile.Core.Diagnostics
{
    /// <summary>
    /// Describes the type of the trace.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Provides Traces you expect to use while troubleshooting an unexpected situation but
        /// that you don't want repeat and create traces that are too verbose
        /// </summary>
        Debug = 0,

        /// <summary>
        /// Provides asynchronous waiting steps to be able to follow execution steps 
        /// </summary>
        Information = 1,

        /// <summary>
        /// Provides Traces that are OUTSIDE application's control. The application might
        /// be able to recover from a warning.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Provides error Traces that should not normally happen and that are likely to imply application malfunction.
        /// </summary>
        Error = 3,

        /// <summary>
        /// Indicates that there should (MUST) really be no traces, but which could be used for debugging.
        /// </summary>
        None = 4,

        DEBUG = Debug,
        Verbose = Debug,
        INFORMATION = Information,
        WARNING = Warning,
        ERROR = Error
    }
}
