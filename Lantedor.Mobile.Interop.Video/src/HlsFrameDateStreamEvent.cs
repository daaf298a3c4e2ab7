using System;
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Event mapping an HLS stream time (milliseconds of the segments' timeline) to the frame's
	/// capture time: int64 stream time, then the capture timestamp.
	/// </summary>
	internal class HlsFrameDateStreamEvent : StreamEventBase
	{
		internal const string DateTimeElementName = "timestamp";
		internal const string StreamTimeElementName = "streamtime";
		internal const string TypeName = "hlsFrameDate";

		public override string EventTypeName => TypeName;

		public long StreamTimeInMilliseconds { get; private set; }

		public DateTime FrameDateTime { get; private set; }

		public HlsFrameDateStreamEvent(long streamTimeInMilliseconds, DateTime frameDateTime)
		{
			StreamTimeInMilliseconds = streamTimeInMilliseconds;
			FrameDateTime = frameDateTime;
		}

		public override byte[] ToBinary()
		{
			// The size is fixed at 16 bytes: 8 for the stream time, then 8 copied from
			// DateTimeToBinary.
			var result = new byte[16];
			// BitConverter uses the machine's byte order, unlike the big-endian FLV writers.
			Array.Copy(BitConverter.GetBytes(StreamTimeInMilliseconds), result, 8);
			Array.Copy(DateTimeToBinary(FrameDateTime), 0, result, 8, 8);
			return result;
		}

		public override string ToLogString()
		{
			return string.Format(CultureInfo.InvariantCulture, "HlsFrameDateStreamEvent: StreamTime: {0}, FrameDateTime: {1}", StreamTimeInMilliseconds, FrameDateTime.ToString("G"));
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement(StreamTimeElementName, StreamTimeInMilliseconds.ToString(CultureInfo.InvariantCulture)));
			// The XML form carries the capture time as timestamp milliseconds, not as the binary
			// encoding.
			rootElement.Add(new XElement(DateTimeElementName, GetTimestampMilliseconds(FrameDateTime).ToString(CultureInfo.InvariantCulture)));
		}
	}
}
