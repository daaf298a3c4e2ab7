namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Describes how the application started up.
    /// </summary>
    public enum ApplicationLaunchMode
    {
        /// <summary>
        /// Tne application started normally.
        /// </summary>
        Regular,

        /// <summary>
        /// The application started from a call.
        /// </summary>
        CallLaunch
    }
}
