namespace Lantedor.Mobile.Core.Notifications;

/// <summary>
/// Platform options for the <see cref="Notifications"/>.
/// </summary>
public class PlatformOptions : IPlatformOptions
{
    /// <summary>
    /// Small icon of the notification on Android, can be null if the app manifest already set one.
    /// </summary>
    public int? SmallIconDrawable { get; set; } = null;
}
