/*
 * Reports a video source state, with optional extra text, as a stream event. The binary form is
 * one state byte followed by the encoded text. The XML form holds the state's integer value, plus
 * an extra element when there is text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml.Linq;

namespace Lantedor.Mobile.Interop.Video
{
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
	internal class PlayerStateStreamEvent : StreamEventBase
	{
		internal const string ExtraInfoElementName = "extra";
		internal const string TypeName = "playerstate";
		internal const string ValueElementName = "value";


		public override string EventTypeName => TypeName;


		public string ExtraInfo { get; private set; }
		public VideoSourceState PlayerState { get; private set; }


		public PlayerStateStreamEvent(VideoSourceState playerState)
			: this(playerState, null)
		{
		}

		public PlayerStateStreamEvent(VideoSourceState playerState, string extraInfo)
		{
			PlayerState = playerState;
			ExtraInfo = extraInfo;
		}

		public override byte[] ToBinary()
		{
			// Only values from 0 to 255 fit in this single byte.
			var playerStateByte = (byte)PlayerState;
			// A null ExtraInfo is passed to the helper as it is, while the XML form leaves the
			// element out for null or empty text.
			var extraInfoBytes = StringToBinary(ExtraInfo);
			var result = new byte[1 + extraInfoBytes.Length];

			result[0] = playerStateByte;
			Array.Copy(extraInfoBytes, 0, result, 1, extraInfoBytes.Length);

			return result;
		}

		public override string ToLogString()
		{
			return string.Format(CultureInfo.InvariantCulture, "PlayerStateStreamEvent: PlayerState: {0}, ExtraInfo: {1}", Enum<VideoSourceState>.GetName(PlayerState), ExtraInfo ?? string.Empty);
		}

		protected override void SetXmlContent(XElement rootElement)
		{
			rootElement.Add(new XElement(ValueElementName, ((int)PlayerState).ToString(CultureInfo.InvariantCulture)));
			if (!string.IsNullOrEmpty(ExtraInfo))
			{
				rootElement.Add(new XElement(ExtraInfoElementName, ExtraInfo));
			}
		}
	}
}
