using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// PESPacket Contains the stream id information for the stream_id field
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules" , "SA1310:FieldNamesMustNotContainUnderscore" , Justification = "Keep old names")]
    public class PESPacket
    {
        /// <summary>
        /// Dsmcc
        /// </summary>
        public const byte DsmccStream = 0xF2;
        /// <summary>
        /// ECM
        /// </summary>
        public const byte Ecm = 0xB0;
        /// <summary>
        /// EMM
        /// </summary>
        public const byte Emm = 0xB1;
        /// <summary>
        /// Extended Stream Id
        /// </summary>
        public const byte ExtendedStreamId = 0xFD;
        /// <summary>
        /// ITU-T H.222.1 type E
        /// </summary>
        public const byte ItuTH222_1TypeEStream = 0xF8;

        /// <summary>
        /// Maximum PES Payload size
        /// </summary>
        public const int MaxPayloadSize = 65500;

        /// <summary>
        /// Padding
        /// </summary>
        public const byte Padding = 0xBE;

        /// <summary>
        /// Private stream 1
        /// </summary>
        public const byte PrivateStream1 = 0xBD;
        /// <summary>
        /// Private stream 2
        /// </summary>
        public const byte PrivateStream2 = 0xBF;
        /// <summary>
        /// Program Stream Directory
        /// </summary>
        public const byte ProgramStreamDirectory = 0xFF;
        /// <summary>
        /// Program Stream Map
        /// </summary>
        public const byte ProgramStreamMap = 0xBC;
        /// <summary>
        /// StartCode
        /// </summary>
        public const byte StartCode = 0x01;
    }
}
