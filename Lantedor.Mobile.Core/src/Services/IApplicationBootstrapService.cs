using System;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Provides a service that handles bootstrapping an application.
    /// Helpful for distinguishing between Call Launch and Regular Launch modes.
    /// </summary>
    public interface IApplicationBootstrapService
    {
        /// <summary>
        /// Get the app launch mode.
        /// </summary>
        ApplicationLaunchMode AppLaunchMode { get; }

        /// <summary>
        /// Supplied through Initialize together with the launch mode, so read it only after
        /// Initialize has run.
        /// </summary>
        bool DidAppSucceededToConnectAtLeastOnce { get; }

        /// <summary>
        /// Whether boostrapping is required.
        /// </summary>
        bool IsApplicationBootstrapModeRequired();

        /// <summary>
        /// Initializes the boostrapping service.
        /// </summary>
        void Initialize(bool isCallLaunch, bool didAppSucceededToConnectAtLeastOnce);

        /// <summary>
        /// Restores the application's default mode.
        /// </summary>
        void RestoreApplicationDefaultMode();

        /// <summary>
        /// Event raised when the default mode has been restored.
        /// </summary>
        event EventHandler DefaultModeRestored;
    }
}
