using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Event without payload that keeps the stream alive while no frame is sent.
	/// </summary>
	internal class KeepAliveStreamEvent : StreamEventBase
	{
		internal const string TypeName = "keepalive";

		public override string EventTypeName => TypeName;

		public override byte[] ToBinary()
		{
			return new byte[0];
		}

		public override string ToLogString()
		{
			return "KeepAliveStreamEvent";
		}

		protected override void SetXmlContent(XElement rootElement)
		{
		}
	}
}
