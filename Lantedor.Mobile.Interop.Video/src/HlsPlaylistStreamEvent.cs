/*
 * Wraps an HLS playlist URL as a stream event: the binary form is the encoded string and the XML
 * form is one value element.
 */
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	internal class HlsPlaylistStreamEvent : StreamEventBase
	{
		internal const string TypeName = "hlsPlaylist";


		public override string EventTypeName => TypeName;


		public string Url
		{
			get;
			private set;
		}


		public HlsPlaylistStreamEvent(string url)
		{
			Url = url;
		}

		/// <summary>
		/// The payload is only the encoded URL, with no other fields.
		/// </summary>
		public override byte[] ToBinary()
		{
			return StringToBinary(Url);
		}

		public override string ToLogString()
		{
			return string.Format(CultureInfo.InvariantCulture, "HlsPlaylistStreamEvent: Url: {0}", Url);
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement("value", Url));
		}
	}
}
