/*
 * Session description types: offer, provisional answer, final answer, or rollback.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum RtcSdpType
    {
        Offer,
        Pranswer,
        Answer,
        Rollback,
    }
}
