/*
 * Media direction states: send and receive, send only, receive only, and inactive.
 */
namespace Lantedor.Mobile.Core.SDP
{
    public enum MediaStreamStatusEnum
    {
        SendRecv,
        SendOnly,
        RecvOnly,
        Inactive
    }
}
