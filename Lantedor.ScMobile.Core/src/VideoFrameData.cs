/*
 * Holds one video frame's bytes together with its timestamp, UTC offset and time zone
 * abbreviation, and gives the object value equality over all four fields.
 */
using System;
using System.Linq;

namespace Lantedor.ScMobile.Core
{
    public class VideoFrameData
    {
        public byte[] Frame { get; set; }
        public DateTime Timestamp { get; set; }
        public string TimeZoneAbbreviation { get; set; }
        public int UtcOffset { get; set; }

        public VideoFrameData(byte[] frame, DateTime timestamp, int utcOffset, String timezoneAbbr)
        {
            Frame = frame;
            Timestamp = timestamp;
            UtcOffset = utcOffset;
            TimeZoneAbbreviation = timezoneAbbr;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((VideoFrameData)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the frame's length rather than its bytes, which stays consistent with Equals:
            // frames with equal bytes have equal lengths.
            return (Frame != null ? Frame.Length.GetHashCode() : 0)
                   ^ Timestamp.GetHashCode()
                   ^ UtcOffset.GetHashCode()
                   ^ (TimeZoneAbbreviation != null ? TimeZoneAbbreviation.GetHashCode() : 0);
        }

        protected bool Equals(VideoFrameData other)
        {
            // Frames match when they are the same array, both null included, or both non-null with
            // identical bytes; the abbreviations are compared ordinally.
            return (ReferenceEquals(Frame, other.Frame) || (Frame != null && other.Frame != null && Frame.SequenceEqual(other.Frame)))
                   && Timestamp.Equals(other.Timestamp)
                   && UtcOffset.Equals(other.UtcOffset)
                   && string.Equals(TimeZoneAbbreviation, other.TimeZoneAbbreviation);
        }
    }
}
