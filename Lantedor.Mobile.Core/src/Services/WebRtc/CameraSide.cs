/*
 * Which camera to use, front or back, with fixed integer values.
 */
namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public enum CameraSide
    {
        Front = 0,
        Back = 1,
    }
}
