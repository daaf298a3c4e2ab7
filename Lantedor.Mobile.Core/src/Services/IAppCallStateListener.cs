using Lantedor.Mobile.Core.Services;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// This service listen to AppCallState and IsUsingVideo events changes
    /// </summary>
    public interface IAppCallStateListener
    {
        /// <summary>
        /// Receives the call state together with the video flag in one call.
        /// </summary>
        void OnCallStateChanged(AppCallState callState, bool isUsingVideo);
    }
}
