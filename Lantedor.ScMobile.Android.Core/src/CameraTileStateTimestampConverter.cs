using System;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Convert a <see cref="VideoFrameData"/> object for display on the camera tile layout
    /// </summary>
    class CameraTileStateTimestampConverter : IBindingConverter<VideoFrameData, string>
    {
        /// <summary>
        /// Converts the specified <paramref name="frame" /> into a <see cref="String" />
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns>The computed string value</returns>
        public string Convert(VideoFrameData frame)
        {
            // Shifts by UtcOffset minutes, e.g. 14:00 with offset -300 shows 09:00, then appends
            // the zone abbreviation with no space before it.
            var timestampAdjusted = frame.Timestamp;

            // Utc offset is in minutes
            timestampAdjusted = timestampAdjusted.AddMinutes(frame.UtcOffset);
            return timestampAdjusted.ToString("MM/dd/yy H:mm:ss") + frame.TimeZoneAbbreviation;
        }
    }
}
