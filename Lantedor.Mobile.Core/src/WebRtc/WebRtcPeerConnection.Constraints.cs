using Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.WebRtc
{
    partial class WebRtcPeerConnection
    {
        /// <summary>Offers and answers are created without extra constraints.</summary>
        private static MediaConstraints DefaultMediaConstraints => new MediaConstraints();
    }
}
