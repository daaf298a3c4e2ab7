/*
 * An RTP transceiver pairing a sender and receiver under a media id. It has a settable desired
 * direction and a read-only current direction, and it can set codec preferences and be stopped.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IRtcRtpTransceiver
    {
        RtcRtpTransceiverDirection CurrentDirection { get; }
        RtcRtpTransceiverDirection Direction { get; set; }
        string Mid { get; }
        IRtcRtpReceiver Receiver { get; }
        IRtcRtpSender Sender { get; }
        bool Stopped { get; }

        void SetCodecPreferences(RtcRtpCodecCapability[] parameters);
        void Stop();
    }
}
