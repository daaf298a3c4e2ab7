/*
 * One frame for the view: image bytes, timestamp, UTC offset and time zone abbreviation, all
 * settable. Equality compares the frame bytes element by element along with the other three
 * fields, so separate instances built from equal data compare equal.
 */
using System;
using System.Linq;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class VideoFrameData 
    {
        public byte[] Frame { get; set; }
        public DateTime Timestamp { get; set; }
        public String TimeZoneAbbreviation { get; set; }
        public int UtcOffset { get; set; }

        public VideoFrameData(byte[] frame, DateTime timestamp, int utcOffset, String timezoneAbbr )
        {
            Frame = frame;
            Timestamp = timestamp;
            UtcOffset = utcOffset;
            TimeZoneAbbreviation = timezoneAbbr;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((VideoFrameData) obj);
        }

        public override int GetHashCode()
        {
            return (Frame != null ? Frame.GetHashCode() : 0)
                ^ Timestamp.GetHashCode()
                ^ UtcOffset.GetHashCode()
                ^ (TimeZoneAbbreviation != null ? TimeZoneAbbreviation.GetHashCode() : 0);
        }

        protected bool Equals(VideoFrameData other)
        {
            // SequenceEqual compares the arrays byte by byte. An empty frame, as raised for
            // blocked video, equals another empty frame that has the same time fields.
            return Frame.SequenceEqual(other.Frame) && Timestamp.Equals(other.Timestamp) && UtcOffset == other.UtcOffset && string.Equals(TimeZoneAbbreviation, other.TimeZoneAbbreviation);
        }
    }
}
