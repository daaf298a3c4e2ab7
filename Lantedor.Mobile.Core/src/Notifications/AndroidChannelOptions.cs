namespace Lantedor.Mobile.Core.Notifications;

public class AndroidChannelOptions : IAndroidChannelOptions
{
    /// <summary>
    /// Keeps the initializer defaults: name "default", no description, vibration and badge both on.
    /// </summary>
    public AndroidChannelOptions()
    {
    }

    /// <summary>
    /// The parameter defaults match the property initializers, so both constructors differ only in
    /// name and description.
    /// </summary>
    public AndroidChannelOptions(string name, string description = default, bool enableVibration = true, bool showBadge = true)
    {
        Name = name;
        Description = description;
        EnableVibration = enableVibration;
        ShowBadge = showBadge;
    }

    /// <summary>
    /// Used whenever no name is supplied, so channels built without one all share this name.
    /// </summary>
    public string Name { get; set; } = "default";

    /// <summary>
    /// Defaults to null.
    /// </summary>
    public string Description { get; set; } = null;

    /// <summary>
    /// <para>
    /// (Android Oreo 8.0 API 26 and up) Whether or not the channel should vibrate on new notifications.
    /// </para>
    /// <para>
    /// Warning: Because you cannot change this value after creating the channel on Android SDK 26 or higher, extra care should be taken ensuring changing this value is done respectfully to the end-user.
    /// </para> 
    /// </summary>
    public bool EnableVibration { get; set; } = true;

    /// <summary>
    /// (Android Oreo 8.0 API 26 and up) Whether or not the channel should display notifications as a badge on an app's icon with push notifications enabled. Defaults value is true.
    /// </summary>
    public bool ShowBadge { get; set; } = true;
}
