/*
 * Signals that video is blocked at a given moment, keeping the frame time together with the offset
 * in minutes and the time zone abbreviation decoded from the payload.
 */
using System;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class VideoBlockedStreamEvent : StreamEventBase
    {
        public const string TypeName = "videoblocked";

        public override string EventTypeName
        {
            get { return TypeName; }
        }

        public string TimeZoneAbbreviation { get; private set; }

        public int UtcOffsetInMinutes { get; private set; }

        /// <summary>
        /// Holds DateTime.MinValue when the payload's time field was -1.
        /// </summary>
        public DateTime VideoFrameDateTime { get; private set; }

        public VideoBlockedStreamEvent(DateTime videoFrameDateTime, int utcOffsetInMinutes, string timeZoneAbbreviation)
        {
            VideoFrameDateTime = videoFrameDateTime;
            UtcOffsetInMinutes = utcOffsetInMinutes;
            TimeZoneAbbreviation = timeZoneAbbreviation;
        }
    }
}
