/*
 * Exposes the platform's native DTMF sender object.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IRtcDtmfSender
    {
        object NativeDtmfSender { get; }
    }
}
