/*
 * Lists the four reasons a device media operation can fail, including user cancellation.
 */
namespace Lantedor.Mobile.Core.Medias
{
    public enum DeviceMediaFailureReason
    {
        Cancelled,
        CameraUnavailable,
        PermissionDenied,
        Unknown
    }
}
