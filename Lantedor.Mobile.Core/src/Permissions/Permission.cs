/*
 * Lists the device permissions the app can ask for. Three of them carry a localized Text attribute
 * holding a resource key, and the rest have no attribute.
 */
using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Mobile.Core.Permissions
{
    public enum Permission
    {
        Camera,
        StorageWrite,
        StorageRead,
        Photos,
        PhotosAddOnly,

        [Text("STE_LABEL_LOCATION", true)]
        LocationAlways,

        [Text("STE_LABEL_LOCATION_WHEN_IN_USE", true)]
        LocationWhenInUse,

        [Text("STE_LABEL_MICROPHONE", true)]
        Microphone,

        Phone,
        PostNotification
    }
}
