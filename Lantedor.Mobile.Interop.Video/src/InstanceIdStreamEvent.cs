/*
 * Carries an instance Guid as a stream event, written in the Guid "N" format of 32 hex digits
 * without hyphens in both the binary and XML forms.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	internal class InstanceIdStreamEvent : StreamEventBase
	{
		internal const string TypeName = "instanceid";
		internal const string ValueElementName = "value";


		public override string EventTypeName => TypeName;


		public Guid InstanceId { get; private set; }


		public InstanceIdStreamEvent(Guid instanceId)
		{
			InstanceId = instanceId;
		}

		public override byte[] ToBinary()
		{
			return StringToBinary(InstanceId.ToString("N"));
		}

		public override string ToLogString()
		{
			// The log line uses the default hyphenated Guid format, which differs from the form
			// sent on the wire.
			return string.Format(CultureInfo.InvariantCulture, "InstanceIdStreamEvent: InstanceId: {0}", InstanceId);
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement(ValueElementName, InstanceId.ToString("N")));
		}
	}
}
