namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// A tile layout that shows a playback camera tile (the playback monitoring page holds one).
    /// </summary>
    public interface IPlaybackTileLayout : ITileLayout
    {
    }
}
