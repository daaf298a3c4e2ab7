/*
 * iOS notification settings: whether to set the badge, and the badge count.
 */
namespace Lantedor.Mobile.Core.Notifications
{
    public interface IiOSOptions
    {
        bool SetBadgeCount { get; }

        int BadgeCount { get; }
    }
}
