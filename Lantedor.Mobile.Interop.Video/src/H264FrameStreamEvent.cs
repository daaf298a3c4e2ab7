/*
 * Serializes one encoded H.264 frame and its time details as a stream event, either as packed
 * binary or as XML, using the base class helpers for the timestamp, strings and byte arrays. Both
 * forms derive the same flag value from the frame's key-frame and hidden state. A hidden frame
 * carries no picture data in either form.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Bit flags packed into the leading byte of the binary form and into the flags element; a
	/// hidden key frame gives 0x01 | 0x02 = 3.
	/// </summary>
	[Flags]
	internal enum H264FrameFlags
	{
		Empty = 0x00,
		KeyFrame = 0x01,
		Hidden = 0x02
	}

	internal class H264FrameStreamEvent : StreamEventBase
	{
		internal const string DataElementName = "data";
		internal const string DateTimeElementName = "timestamp";
		internal const string FlagsElementName = "flags";
		internal const string TimeZoneAbbreviationElementName = "tzabbr";
		internal const string TypeName = "h264frame";
		internal const string UtcOffsetElementName = "utcoffset";


		public override string EventTypeName => TypeName;


		public string TimeZoneAbbreviation
		{
			get;
			private set;
		}

		public int? UtcOffsetInMinutes
		{
			get;
			private set;
		}

		public EncodedVideoFrameContent VideoFrame
		{
			get;
			private set;
		}


		public H264FrameStreamEvent(EncodedVideoFrameContent videoFrameContent)
			: this(videoFrameContent, null, null)
		{
		}

		/// <summary>
		/// A null offset or abbreviation means it is unknown: the binary form then writes
		/// placeholders, while the XML form leaves those elements out.
		/// </summary>
		public H264FrameStreamEvent(EncodedVideoFrameContent videoFrameContent, int? utcOffsetInMinutes, string timeZoneAbbreviation)
		{
			VideoFrame = videoFrameContent;
			UtcOffsetInMinutes = utcOffsetInMinutes;
			TimeZoneAbbreviation = timeZoneAbbreviation;
		}

		/// <summary>
		/// The layout is one flag byte, then the timestamp bytes, the four-byte offset, the
		/// abbreviation bytes and the frame data, each copied in that order at a running index.
		/// </summary>
		public override byte[] ToBinary()
		{
			var flags = H264FrameFlags.Empty;
			if (VideoFrame.IsKeyFrame)
			{
				flags |= H264FrameFlags.KeyFrame;
			}
			if (VideoFrame.IsHidden)
			{
				flags |= H264FrameFlags.Hidden;
			}
			var flagsByte = (byte)flags;

			var timestampBytes = DateTimeToBinary(VideoFrame.DateTime);
			// BitConverter writes the int in the machine's byte order; a null offset becomes -1,
			// so -1 cannot be told apart from a real offset of -1.
			var offsetBytes = BitConverter.GetBytes(UtcOffsetInMinutes ?? -1);
			var timeZoneAbbrBytes = StringToBinary(TimeZoneAbbreviation);

			// A hidden frame still passes an empty array through the helper, so the data slot
			// keeps its place in the layout.
			var frameData = ByteArrayToBinary(VideoFrame.IsHidden ? new byte[0] : (byte[])VideoFrame.Data);
			var result = new byte[1 + timestampBytes.Length + offsetBytes.Length + timeZoneAbbrBytes.Length + frameData.Length];
			var index = 0;

			result[0] = flagsByte;
			index++;

			Array.Copy(timestampBytes, 0, result, index, timestampBytes.Length);
			index += timestampBytes.Length;

			Array.Copy(offsetBytes, 0, result, index, offsetBytes.Length);
			index += offsetBytes.Length;

			Array.Copy(timeZoneAbbrBytes, 0, result, index, timeZoneAbbrBytes.Length);
			index += timeZoneAbbrBytes.Length;

			Array.Copy(frameData, 0, result, index, frameData.Length);

			return result;
		}

		public override string ToLogString()
		{
			return "H264FrameStreamEvent";
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			var flags = H264FrameFlags.Empty;
			if (VideoFrame.IsKeyFrame)
			{
				flags |= H264FrameFlags.KeyFrame;
			}
			if (VideoFrame.IsHidden)
			{
				flags |= H264FrameFlags.Hidden;
			}
			var timestamp = GetTimestampMilliseconds(VideoFrame.DateTime);

			rootElement.Add(new XElement(FlagsElementName, ((byte)flags).ToString(CultureInfo.InvariantCulture)));
			rootElement.Add(new XElement(DateTimeElementName, timestamp.ToString(CultureInfo.InvariantCulture)));
			if (!VideoFrame.IsHidden)
				rootElement.Add(new XElement(DataElementName, Convert.ToBase64String(VideoFrame.Data)));

			// Unlike the binary form, the XML form adds the offset and abbreviation elements only
			// when they have values.
			if (UtcOffsetInMinutes != null)
			{
				rootElement.Add(new XElement(UtcOffsetElementName, UtcOffsetInMinutes.Value.ToString(CultureInfo.InvariantCulture)));
			}
			if (!string.IsNullOrEmpty(TimeZoneAbbreviation))
			{
				rootElement.Add(new XElement(TimeZoneAbbreviationElementName, TimeZoneAbbreviation));
			}
		}
	}
}
