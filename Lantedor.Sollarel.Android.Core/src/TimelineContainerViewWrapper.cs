namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Timeline drawing limits shared by the playback seek views.
    /// </summary>
    internal static class TimelineContainerViewWrapper
    {
        /// <summary>
        /// Recording blocks this short or shorter are not drawn (the timeline queries at a one second precision).
        /// </summary>
        public static readonly System.TimeSpan BlockMinimumDuration = System.TimeSpan.FromSeconds(1);
    }
}
