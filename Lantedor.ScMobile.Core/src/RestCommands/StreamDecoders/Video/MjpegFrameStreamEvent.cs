/*
 * Wraps one decoded MJPEG image with its timestamp, the UTC offset in minutes and the time zone
 * abbreviation, as read by StreamEventDecoder.
 */
namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class MjpegFrameStreamEvent : StreamEventBase
    {
        public const string TypeName = "mjpegframe";

        public override string EventTypeName
        {
            get { return TypeName; }
        }

        public string TimeZoneAbbreviation { get; private set; }

        public int UtcOffsetInMinutes { get; private set; }

        public VideoFrameContent VideoFrameContent { get; private set; }

        /// <summary>
        /// Used when the payload carries no timestamp: the offset is set to -1 and the abbreviation
        /// to null, so callers see those values in place of time zone data.
        /// </summary>
        public MjpegFrameStreamEvent(VideoFrameContent videoFrameContent)
            : this(videoFrameContent, -1, null)
        {
        }

        public MjpegFrameStreamEvent(VideoFrameContent videoFrameContent, int utcOffset, string timeZoneAbbr)
        {
            VideoFrameContent = videoFrameContent;
            UtcOffsetInMinutes = utcOffset;
            TimeZoneAbbreviation = timeZoneAbbr;
        }
    }
}
