namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Reprensents the state of the application related to call
    /// </summary>
    public enum AppCallState
    {
        /// <summary>
        /// InCall is the first value, so a default AppCallState reads as InCall, not NotInCall.
        /// </summary>
        InCall,
        NotInCall
    }
}
