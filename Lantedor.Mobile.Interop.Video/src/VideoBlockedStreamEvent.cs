using System;
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Event sent in place of a frame the user may not see: timestamp, UTC offset and time zone
	/// abbreviation, laid out like the frame events.
	/// </summary>
	internal class VideoBlockedStreamEvent : StreamEventBase
	{
		internal const string DateTimeElementName = "timestamp";
		internal const string TimeZoneAbbreviationElementName = "tzabbr";
		internal const string TypeName = "videoblocked";
		internal const string UtcOffsetElementName = "utcoffset";

		public override string EventTypeName => TypeName;

		public string TimeZoneAbbreviation { get; private set; }

		public int UtcOffsetInMinutes { get; private set; }

		public DateTime VideoFrameDateTime { get; private set; }

		public VideoBlockedStreamEvent(DateTime videoFrameDateTime, int utcOffsetInMinutes, string timeZoneAbbreviation)
		{
			VideoFrameDateTime = videoFrameDateTime;
			UtcOffsetInMinutes = utcOffsetInMinutes;
			TimeZoneAbbreviation = timeZoneAbbreviation;
		}

		public override byte[] ToBinary()
		{
			// Binary layout: timestamp bytes, then the 4-byte offset in machine byte order, then
			// the abbreviation bytes, copied end to end with no separators.
			var timestampBytes = DateTimeToBinary(VideoFrameDateTime);
			var offsetBytes = BitConverter.GetBytes(UtcOffsetInMinutes);
			var timeZoneAbbrBytes = StringToBinary(TimeZoneAbbreviation);
			var result = new byte[timestampBytes.Length + offsetBytes.Length + timeZoneAbbrBytes.Length];
			Array.Copy(timestampBytes, 0, result, 0, timestampBytes.Length);
			Array.Copy(offsetBytes, 0, result, timestampBytes.Length, offsetBytes.Length);
			Array.Copy(timeZoneAbbrBytes, 0, result, timestampBytes.Length + offsetBytes.Length, timeZoneAbbrBytes.Length);
			return result;
		}

		public override string ToLogString()
		{
			// A null abbreviation is logged as empty text rather than failing the format.
			return string.Format(CultureInfo.InvariantCulture, "VideoBlockedStreamEvent: VideoFrameDateTime: {0}, UtcOffsetInMinutes: {1}, TimeZoneAbbreviation: {2}",
				VideoFrameDateTime.ToString("G"), UtcOffsetInMinutes, TimeZoneAbbreviation ?? string.Empty);
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			// The timestamp is written as milliseconds and the offset as whole minutes, both in
			// invariant culture so readers never see locale digits or separators.
			rootElement.Add(new XElement(DateTimeElementName, GetTimestampMilliseconds(VideoFrameDateTime).ToString(CultureInfo.InvariantCulture)));
			rootElement.Add(new XElement(UtcOffsetElementName, UtcOffsetInMinutes.ToString(CultureInfo.InvariantCulture)));
			// The XML leaves the tzabbr element out when the abbreviation is null or empty, but
			// the binary form always carries its encoded bytes.
			if (!string.IsNullOrEmpty(TimeZoneAbbreviation))
			{
				rootElement.Add(new XElement(TimeZoneAbbreviationElementName, TimeZoneAbbreviation));
			}
		}
	}
}
