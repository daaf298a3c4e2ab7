/*
 * Lists the two camera choices, Front first and then Rear.
 */
namespace Lantedor.Mobile.Core.Medias
{
    public enum CameraDevice
    {
        Front,
        Rear
    }
}
