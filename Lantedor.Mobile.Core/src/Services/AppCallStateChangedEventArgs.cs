/*
 * Carries a call's new state, and whether the call uses video, to handlers of a call-state change.
 */
namespace Lantedor.Mobile.Core.Services;

public class AppCallStateChangedEventArgs : EventArgs
{
    public AppCallState AppCallState { get; }
    public bool IsUsingVideo { get; }

    public AppCallStateChangedEventArgs(AppCallState appCallState, bool isUsingVideo)
    {
        AppCallState = appCallState;
        IsUsingVideo = isUsingVideo;
    }
}
