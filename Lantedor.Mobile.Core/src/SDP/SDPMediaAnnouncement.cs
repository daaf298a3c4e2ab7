namespace Lantedor.Mobile.Core.SDP
{
    /// <summary>
    /// An audio/video announcement in SDP
    /// </summary>
    public class SDPMediaAnnouncement
    {
        /// <summary>
        /// Prefix of the SDP attribute line that maps an RTP payload type to a codec.
        /// </summary>
        public const string MEDIA_FORMAT_ATTRIBUE_PREFIX = "a=rtpmap:";
        public const MediaStreamStatusEnum DEFAULT_STREAM_STATUS = MediaStreamStatusEnum.SendRecv;

        /// <summary>
        /// Transport port carried in the media ("m=") line.
        /// </summary>
        public int Port;
        /// <summary>
        /// SDP lines are terminated with carriage return plus line feed.
        /// </summary>
        public const string m_CRLF = "\r\n";
        /// <summary>
        /// Gets or sets the the media stream status.
        /// </summary>	
        public MediaStreamStatusEnum? MediaStreamStatus { get; set; }
        /// <summary>
        /// The media type of this announcement (<see cref="SDPMediaTypesEnum"/>)
        /// </summary>
        public SDPMediaTypesEnum Media = SDPMediaTypesEnum.audio;

        public SDPMediaAnnouncement(SDPMediaTypesEnum media)
        {
            this.Media = media;
        }

    }
    /// <summary>
    /// The SDP attribute lines that give a media stream's direction
    /// </summary>
    public class MediaStreamStatusType
    {
        /// <summary>
        /// Direction attributes: send and receive, send only, receive only, or neither (inactive).
        /// </summary>
        public const string SEND_RECV_ATTRIBUTE = "a=sendrecv";
        public const string SEND_ONLY_ATTRIBUTE = "a=sendonly";
        public const string RECV_ONLY_ATTRIBUTE = "a=recvonly";
        public const string INACTIVE_ATTRIBUTE = "a=inactive";


        public MediaStreamStatusType()
        {

        }
    }

}
