using System;
using System.Text;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Base of the events sent in the multipart event stream. Binary fields are little-endian:
	/// strings and byte arrays as an int32 length and their bytes (UTF-8 for strings), times as
	/// int64 milliseconds since the Unix epoch (-1 for none). The XML form is an "event" element
	/// with the type name as attribute.
	/// </summary>
	internal abstract class StreamEventBase : IStreamEvent
	{
		internal const string RootElementName = "event";
		internal const string TypeAttributeName = "type";
		internal static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public abstract string EventTypeName { get; }

		public abstract byte[] ToBinary();

		public abstract string ToLogString();

		public string ToXml()
		{
			var rootElement = new XElement(RootElementName, new XAttribute(TypeAttributeName, EventTypeName));
			SetXmlContent(rootElement);
			return rootElement.ToString(SaveOptions.DisableFormatting);
		}

		protected abstract void SetXmlContent(XElement rootElement);

		protected static long GetTimestampMilliseconds(DateTime dateTime)
		{
			return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
		}

		protected static byte[] DateTimeToBinary(DateTime? dateTime)
		{
			return BitConverter.GetBytes(dateTime.HasValue ? GetTimestampMilliseconds(dateTime.Value) : -1L);
		}

		protected static byte[] StringToBinary(string value)
		{
			return ByteArrayToBinary(string.IsNullOrEmpty(value) ? null : Encoding.UTF8.GetBytes(value));
		}

		protected static byte[] ByteArrayToBinary(byte[] data)
		{
			data = data ?? new byte[0];
			var result = new byte[4 + data.Length];
			Array.Copy(BitConverter.GetBytes(data.Length), result, 4);
			Array.Copy(data, 0, result, 4, data.Length);
			return result;
		}
	}
}
