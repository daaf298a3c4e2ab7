/*
 * Carries a server identifier as a stream event: the binary form is the encoded string and the XML
 * form is one value element.
 */
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	internal class ServerIdStreamEvent : StreamEventBase
	{
		internal const string TypeName = "serverid";
		internal const string ValueElementName = "value";


		public override string EventTypeName => TypeName;


		public string ServerId { get; private set; }


		public ServerIdStreamEvent(string serverId)
		{
			ServerId = serverId;
		}

		public override byte[] ToBinary()
		{
			// The payload is the bare encoded string, with no other header fields.
			return StringToBinary(ServerId);
		}

		public override string ToLogString()
		{
			return string.Format(CultureInfo.InvariantCulture, "ServerIdStreamEvent: ServerId: {0}", ServerId);
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement(ValueElementName, ServerId));
		}
	}
}
