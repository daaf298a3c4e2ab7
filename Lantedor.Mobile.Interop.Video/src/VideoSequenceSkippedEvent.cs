using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Event sent when playback jumps over a gap between video sequences: one byte, 1 when the
	/// jump comes from a seek.
	/// </summary>
	internal class VideoSequenceSkippedEvent : StreamEventBase
	{
		internal const string TypeName = "videosequenceskipped";
		internal const string ValueElementName = "value";

		public override string EventTypeName => TypeName;

		public bool FromSeek { get; private set; }

		public VideoSequenceSkippedEvent(bool fromSeek)
		{
			FromSeek = fromSeek;
		}

		public override byte[] ToBinary()
		{
			return new[] { (byte)(FromSeek ? 1 : 0) };
		}

		public override string ToLogString()
		{
			return "VideoSequenceSkippedEvent: FromSeek: " + FromSeek;
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement(ValueElementName, FromSeek ? "1" : "0"));
		}
	}
}
