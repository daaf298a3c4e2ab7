/*
 * Settable Android notification channel settings: name, description, vibration and badge display.
 */
namespace Lantedor.Mobile.Core.Notifications
{
    public interface IAndroidChannelOptions
    {
        string Name { get; set; }

        string Description { get; set; }

        bool EnableVibration { get; set; }

        bool ShowBadge { get; set; }
    }
}
