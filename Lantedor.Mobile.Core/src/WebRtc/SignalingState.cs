/*
 * Signaling states of the offer/answer exchange, from stable to closed.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum SignalingState
    {
        Stable,
        HaveLocalOffer,
        HaveLocalPrAnswer,
        HaveRemoteOffer,
        HaveRemotePrAnswer,
        Closed,
    }
}
