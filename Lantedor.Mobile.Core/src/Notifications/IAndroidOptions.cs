/*
 * Settable Android notification settings: a nullable small icon id, view and dismiss texts, a
 * color given as a hex string, tap behavior and a channel id.
 */
namespace Lantedor.Mobile.Core.Notifications
{
    public interface IAndroidOptions
    {
        int? SmallDrawableIcon { get; set; }

        string ViewText { get; set; }

        string DismissText { get; set; }

        string HexColor { get; set; }

        bool ForceOpenAppOnNotificationTap { get; set; }

        string AndroidChannelId { get; set; }
    }
}
