using System;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// This service gives access to the information about current call state and other state params
    /// </summary>    
    public interface ICurrentCallStateService
    {
        /// <summary>
        /// Get the current app call state
        /// </summary>
        AppCallState AppCallState { get; }

        /// <summary>
        /// Check if the app is currently using video
        /// </summary>
        bool IsUsingVideo { get; }

        /// <summary>
        /// Event to subscribe when AppCallState or IsUsingVideo is changed
        /// </summary>
        event EventHandler<AppCallStateChangedEventArgs> AppCallStateChanged;
    }
}
