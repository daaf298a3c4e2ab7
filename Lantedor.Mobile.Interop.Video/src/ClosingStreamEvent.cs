using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Event without payload sent last, when the server closes the stream.
	/// </summary>
	internal class ClosingStreamEvent : StreamEventBase
	{
		internal const string TypeName = "closing";

		public override string EventTypeName => TypeName;

		public override byte[] ToBinary()
		{
			return new byte[0];
		}

		public override string ToLogString()
		{
			return "ClosingStreamEvent";
		}

		protected override void SetXmlContent(XElement rootElement)
		{
		}
	}
}
