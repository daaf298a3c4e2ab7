// Stand-in for the Security Center SDK (Lantedor.Sdk.Media): the small media types shared by the
// video source filters, the cameras and the exporter.
using System;

namespace Lantedor.Sdk.Media
{
    public enum StreamingType
    {
        Live,
        Playback,
        PlaybackAndExport
    }

    /// <summary>Kind of stream a viewer receives: Motion JPEG pictures or H.264.</summary>
    public enum StreamType
    {
        Mjpg,
        H264
    }

    /// <summary>A span of time; times are UTC.</summary>
    public class DateTimeRange
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool ContainsTime(DateTime time)
        {
            DateTime utc = time.ToUniversalTime();
            return StartTime <= utc && utc <= EndTime;
        }

        public override string ToString()
        {
            return StartTime.ToString("o") + " - " + EndTime.ToString("o");
        }
    }
}
