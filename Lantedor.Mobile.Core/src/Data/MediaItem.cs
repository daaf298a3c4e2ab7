namespace Lantedor.Mobile.Core.Data;

/// <summary>
/// A media file as the user names and describes it.
/// </summary>
public class MediaItem
{
    public string? Name { get; set; }

    public string? Description { get; set; }
}
