using System;
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Event giving the camera's time zone id and whether it is online: the id, then a flags byte.
	/// </summary>
	internal class CameraInfoStreamEvent : StreamEventBase
	{
		/// <summary>
		/// Only bit 0 is defined, so every other bit is written as zero.
		/// </summary>
		[Flags]
		internal enum CameraInfoFlags : byte
		{
			None = 0,
			/// <summary>
			/// The value goes into the last byte of the binary form.
			/// </summary>
			IsOnline = 1,
		}

		internal const string IsOnlineElementName = "isonline";
		internal const string TimeZoneIdElementName = "timezoneid";
		internal const string TypeName = "camerainfo";

		public override string EventTypeName => TypeName;

		public bool IsOnline { get; private set; }

		public string TimeZoneId { get; private set; }

		public CameraInfoStreamEvent(string timeZoneId, bool isOnline)
		{
			TimeZoneId = timeZoneId;
			IsOnline = isOnline;
		}

		public override byte[] ToBinary()
		{
			var timeZoneIdBytes = StringToBinary(TimeZoneId);
			var result = new byte[timeZoneIdBytes.Length + 1];
			Array.Copy(timeZoneIdBytes, result, timeZoneIdBytes.Length);
			// The flags byte comes straight after the id bytes, so a reader finds it as the final
			// byte whatever the id length is.
			result[timeZoneIdBytes.Length] = (byte)(IsOnline ? CameraInfoFlags.IsOnline : CameraInfoFlags.None);
			return result;
		}

		public override string ToLogString()
		{
			return string.Format(CultureInfo.InvariantCulture, "CameraInfoStreamEvent: TimeZoneId: {0}, IsOnline: {1}", TimeZoneId, IsOnline);
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement(TimeZoneIdElementName, TimeZoneId));
			// Written as "1" or "0", not as true or false.
			rootElement.Add(new XElement(IsOnlineElementName, IsOnline ? "1" : "0"));
		}
	}
}
