/*
 * Holds the iOS notification settings: a badge count and whether that count should be set.
 */
namespace Lantedor.Mobile.Core.Notifications;

public class iOSOptions : IiOSOptions
{
    public int BadgeCount { get; set; } = 0;

    public bool SetBadgeCount { get; set; } = false;
}
