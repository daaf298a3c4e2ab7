namespace Lantedor.Mobile.Core.Notifications;

/// <summary>
/// ViewText and DismissText default to fixed English strings, not ResourcesProvider lookups.
/// </summary>
public class AndroidOptions : IAndroidOptions
{
    public string ViewText { get; set; } = "View";

    public string DismissText { get; set; } = "Dismiss";

    /// <summary>
    /// Defaults to #FFFFFFFF.
    /// </summary>
    public string HexColor { get; set; } = "#FFFFFFFF";

    /// <summary>
    /// Null unless set; no drawable is chosen here.
    /// </summary>
    public int? SmallDrawableIcon { get; set; } = null;

    /// <summary>
    /// Whether the app will be launched after making the click on the notification from notification bar. Defaults to true.
    /// </summary>
    public bool ForceOpenAppOnNotificationTap { get; set; } = true;

    /// <summary>
    /// For Android, null causes only the local NotificationChannel channelId to be used. Defaults to null. If you have multiple channelIds then you can specify the ID here which gets wired up with the messages.
    /// </summary>
    public string AndroidChannelId { get; set; } = default;
}
