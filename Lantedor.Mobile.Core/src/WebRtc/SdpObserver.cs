/*
 * Turns the native SDP observer's four callbacks, for creating and for setting session
 * descriptions, into optional delegates fixed at construction. Each callback forwards its argument
 * to its handler and does nothing when that handler is null.
 */
using Lantedor.Mobile.Maui.WebRTC;
using B = Lantedor.Mobile.Maui.WebRTC.Android;
using A = Lantedor.Mobile.Maui.WebRTC.Android;


namespace Lantedor.Mobile.Core.WebRtc;

class SdpObserver : Java.Lang.Object, B.ISdpObserver
{
    public Action<B.SessionDescription> OnCreateSuccessHandler { private get; init; }
    public Action<string> OnCreateFailureHandler { private get; init; }
    public Action OnSetSuccessHandler { private get; init; }
    public Action<string> OnSetFailureHandler { private get; init; }

    /// <summary>
    /// Failure reasons arrive only as text.
    /// </summary>
    public void OnCreateFailure(string failure)
    {
        OnCreateFailureHandler?.Invoke(failure);
    }

    /// <summary>
    /// The native description is passed on without conversion.
    /// </summary>
    public void OnCreateSuccess(B.SessionDescription sessionDescription)
    {
        OnCreateSuccessHandler?.Invoke(sessionDescription);
    }

    public void OnSetFailure(string failure)
    {
        OnSetFailureHandler?.Invoke(failure);
    }

    public void OnSetSuccess()
    {
        OnSetSuccessHandler?.Invoke();
    }
}
