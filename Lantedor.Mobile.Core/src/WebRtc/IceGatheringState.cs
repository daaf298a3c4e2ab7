/*
 * Progress of ICE candidate gathering: not started, gathering, or complete.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum IceGatheringState
    {
        New,
        Gathering,
        Complete,
    }
}
