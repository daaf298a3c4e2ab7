namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Provides a shared way to access the current call state for the entire app.
    /// 
    /// This is a simpler solution for situations where resolving the service is too cumbersome - page constructors for example.
    /// </summary>
    internal sealed class CurrentCallStateService : ICurrentCallStateService, IAppCallStateListener
    {
        /// <summary>
        /// The current <see cref="AppCallState"/> of the app.
        /// </summary>
        public AppCallState AppCallState { get; private set;  }

        /// <summary>
        /// Whether the app is using video
        /// </summary>
        public bool IsUsingVideo { get; private set; }

        /// <inheritdoc/>
        public event EventHandler<AppCallStateChangedEventArgs>? AppCallStateChanged;

        /// <inheritdoc/>
        public void OnCallStateChanged(AppCallState callState, bool isUsingVideo)
        {
            // Properties are set before the event fires, so handlers reading AppCallState or
            // IsUsingVideo see the new values. Repeated identical states are not filtered here.
            AppCallState = callState;
            IsUsingVideo = isUsingVideo;
            AppCallStateChanged?.Invoke(this, new AppCallStateChangedEventArgs(callState, isUsingVideo));
        }
    }
}
