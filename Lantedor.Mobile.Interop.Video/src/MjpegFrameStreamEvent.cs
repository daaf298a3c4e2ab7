/*
 * Serializes one MJPEG frame as a stream event, in binary or XML form. Frames built with only
 * content carry no date information: the binary form writes a null timestamp, an offset of -1 and
 * an empty abbreviation in those slots, and the XML form leaves those elements out.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	internal class MjpegFrameStreamEvent : StreamEventBase
	{
		internal const string DataElementName = "data";
		internal const string DateTimeElementName = "timestamp";
		internal const string TimeZoneAbbreviationElementName = "tzabbr";
		internal const string TypeName = "mjpegframe";
		internal const string UtcOffsetElementName = "utcoffset";

		/// <summary>
		/// False only for events built with the single-argument constructor; it chooses between the
		/// real timestamp, offset and abbreviation and the placeholders.
		/// </summary>
		private readonly bool m_includeDateTime;


		public override string EventTypeName => TypeName;


		public string TimeZoneAbbreviation
		{
			get;
			private set;
		}

		public int UtcOffsetInMinutes
		{
			get;
			private set;
		}

		public VideoFrameContent VideoFrameContent
		{
			get;
			private set;
		}


		public MjpegFrameStreamEvent(VideoFrameContent videoFrameContent)
			: this(videoFrameContent, -1, null)
		{
			// The chained constructor sets this flag to true first, so this line has to run after
			// it to turn the flag off.
			m_includeDateTime = false;
		}

		public MjpegFrameStreamEvent(VideoFrameContent videoFrameContent, int utcOffset, string timeZoneAbbr)
		{
			VideoFrameContent = videoFrameContent;
			UtcOffsetInMinutes = utcOffset;
			TimeZoneAbbreviation = timeZoneAbbr;
			m_includeDateTime = true;
		}

		/// <summary>
		/// Unlike the H.264 event there is no leading flag byte: the timestamp, the four-byte
		/// offset, the abbreviation and the JPEG data are copied in that order at a running index.
		/// </summary>
		public override byte[] ToBinary()
		{
			var timestampBytes = DateTimeToBinary(m_includeDateTime ? (DateTime?)VideoFrameContent.DateTime : default(DateTime?));
			var offsetBytes = BitConverter.GetBytes(m_includeDateTime ? UtcOffsetInMinutes : -1);
			var timeZoneAbbrBytes = StringToBinary(m_includeDateTime ? TimeZoneAbbreviation : string.Empty);
			var jpgData = ByteArrayToBinary((byte[])VideoFrameContent.Data);
			var result = new byte[timestampBytes.Length + offsetBytes.Length + timeZoneAbbrBytes.Length + jpgData.Length];
			var index = 0;

			Array.Copy(timestampBytes, 0, result, index, timestampBytes.Length);
			index += timestampBytes.Length;

			Array.Copy(offsetBytes, 0, result, index, offsetBytes.Length);
			index += offsetBytes.Length;

			Array.Copy(timeZoneAbbrBytes, 0, result, index, timeZoneAbbrBytes.Length);
			index += timeZoneAbbrBytes.Length;

			Array.Copy(jpgData, 0, result, index, jpgData.Length);

			return result;
		}

		public override string ToLogString()
		{
			// The stored offset is logged as it is, so events built without date information show
			// -1.
			return string.Format(CultureInfo.InvariantCulture, "MjpegFrameStreamEvent: VideoFrameDateTime: {0}, UtcOffsetInMinutes: {1}, TimeZoneAbbreviation: {2}, Length of frame data: {3}",
			VideoFrameContent.DateTime.ToString("G"), UtcOffsetInMinutes, TimeZoneAbbreviation ?? string.Empty, VideoFrameContent.Data == null ? 0 : VideoFrameContent.Data.Length);
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement(DataElementName, Convert.ToBase64String(VideoFrameContent.Data)));
			// Without date information the XML holds only the data element.
			if (m_includeDateTime)
			{
				var timestamp = GetTimestampMilliseconds(VideoFrameContent.DateTime);
				rootElement.Add(new XElement(DateTimeElementName, timestamp.ToString(CultureInfo.InvariantCulture)));
				rootElement.Add(new XElement(UtcOffsetElementName, UtcOffsetInMinutes.ToString(CultureInfo.InvariantCulture)));
				if (!string.IsNullOrEmpty(TimeZoneAbbreviation))
				{
					rootElement.Add(new XElement(TimeZoneAbbreviationElementName, TimeZoneAbbreviation));
				}
			}
		}
	}
}
