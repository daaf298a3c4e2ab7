/*
 * Formats a video frame's timestamp for display. It shifts the stored time by the frame's offset
 * in minutes, prints month/day/two-digit year with 24-hour time, and appends the time-zone
 * abbreviation.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

namespace Lantedor.Sollarel.Android.Core
{
    internal class CameraTileStateTimestampConverter : IBindingConverter<VideoFrameData, string>
    {
        public string Convert(VideoFrameData frame)
        {
            var utcTime = frame.Timestamp;
            // Example: 18:00 with an offset of -300 gives 13:00 local.
            var localTime = utcTime.AddMinutes(frame.UtcOffset);

            // No separator is inserted, so the abbreviation follows the seconds directly.
            return localTime.ToString("MM/dd/yy H:mm:ss") + frame.TimeZoneAbbreviation;
        }
    }
}
