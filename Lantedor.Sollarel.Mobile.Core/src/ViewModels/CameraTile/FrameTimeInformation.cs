using System;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    /// <summary>
    /// A class containing the time information related to a video frame.
    /// </summary>
    public class FrameTimeInformation
    {
        /// <summary>
        /// Gets the timestamp of the frame.
        /// </summary>
        public DateTime FrameTimestamp { get; private set; } // Time information extracted from the video frame (in the local timezone of the server)

        /// <summary>
        /// Gets the timezone's abbreviation of the area where the server is located. Example: 'EST'.
        /// </summary>
        public string TimezoneAbbreviation { get; private set; } // Abbreviation of the timezone where the server is located, taking daylight saving time into consideration

        /// <summary>
        /// Gets the timestamp offset from UTC in minutes. To get the UTC-corrected time, add the given number of minutes to the frame's timestamp. Example: -300 is UTC-5, if you wish to convert to UTC, call 'frameTimestamp.AddMinutes(-300)
        /// </summary>
        public int UtcOffset { get; private set; } // Used to get a UTC time from the time embedded in the frame. To do so, call the method AddMinutes() on the FrameTimestamp with the UtcOffset

        /// <summary>
        /// Private so that instances are only built from a frame through From.
        /// </summary>
        private FrameTimeInformation(DateTime frameTimestamp, int utcOffset, string timezoneAbbreviation)
        {
            FrameTimestamp = frameTimestamp;
            UtcOffset = utcOffset;
            TimezoneAbbreviation = timezoneAbbreviation;
        }

        /// <summary>
        /// Returns null for a null frame instead of throwing, so callers must handle a missing time
        /// information.
        /// </summary>
        public static FrameTimeInformation From(VideoFrameData frame)
        {
            if (frame == null)
                return null;
            return new FrameTimeInformation(frame.Timestamp, frame.UtcOffset, frame.TimeZoneAbbreviation);
        }
    }
}
