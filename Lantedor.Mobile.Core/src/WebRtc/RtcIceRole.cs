/*
 * ICE agent role: the controlling or the controlled side.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum RtcIceRole
    {
        Controlling,
        Controlled,
    }
}
