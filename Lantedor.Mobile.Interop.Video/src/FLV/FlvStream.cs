using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Lantedor.Mobile.Interop.Video.FLV
{
    /// <summary>
    /// Writer class that generates an FLV file
    /// </summary>
    internal class FlvStream
    {
        /// <summary>
        /// Underlying stream where the data is going
        /// </summary>
        private readonly Stream m_stream;

        /// <summary>
        /// Initializes a new instance of the FLVStream class with the underlying stream
        /// </summary>
        /// <param name="stream">Buffered stream where data are buffered</param>
        public FlvStream(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// WriteHeader seeks back to patch sizes, so the underlying stream must support seeking.
        /// </summary>
        public long Position
        {
            get { return m_stream.Position; }
            set
            {
                m_stream.Position = value;
            }
        }

        /// <summary>
        /// Write a header
        /// </summary>
        /// <param name="header">Packet to be written</param>
        public void WriteHeader(FlvHeader header)
        {
            Write(FlvHeader.Signature, 3);                                                                                // FLV
            WriteUInt08(FlvHeader.Version);                                                                               // VERSION
            WriteUInt08(FlvHeader.Flags);                                                                                 // FLAGS
            WriteUInt32(FlvHeader.Offset);                                                                                // DATAOFFSET
            WriteUInt32(FlvHeader.PreviousTagSize);                                                                       // PREVIOUSTAGESIZE

            // metadata filler
            {
                // metadata section
                WriteUInt08(FlvTagType.Meta);      // METADATATAGTYPE (0x12 == 18)
                // s0 marks the 3-byte size field, which is patched once the AMF body length is
                // known.
                long s0 = Position;
                WriteUInt24(0);         // METADATADATASIZE
                WriteUInt24(0);         // TIMESTAMP
                WriteUInt32(0);         // RESERVED

                // metadata message
                long s1 = Position;
                WriteUInt08(0x02);      // PACKAGESTR TYPE (0x02 == 2: string)
                WriteAmfString("onMetaData");   // PACKAGESTR VALUE
                WriteUInt08(0x08);              // PACKAGEARR TYPE (0x08 == 8: array)
                // The ECMA array count, 7, must match the seven key/value pairs written below.
                WriteUInt32(7);                 // PACKAGEARR SIZE
                WriteAmfString("duration");     // PACKAGEARR KEY length
                WriteAmfDouble(0.0);            // PACKAGEARR VALUE
                WriteAmfString("width");        // PACKAGEARR KEY length
                WriteAmfDouble(header.Width);   // PACKAGEARR VALUE
                WriteAmfString("height");       // PACKAGEARR KEY length
                WriteAmfDouble(header.Height);  // PACKAGEARR VALUE
                WriteAmfString("videodatarate");// PACKAGEARR KEY length
                WriteAmfDouble(0.0);            // PACKAGEARR VALUE
                WriteAmfString("framerate");    // PACKAGEARR KEY length
                WriteAmfDouble(header.FrameRate);// PACKAGEARR VALUE
                WriteAmfString("videocodecid"); // PACKAGEARR KEY length
                WriteAmfDouble(Convert.ToDouble(7));// PACKAGEARR VALUE (7: AVC)
                WriteAmfString("filesize");     // PACKAGEARR KEY length
                WriteAmfDouble(0.0);            // PACKAGEARR VALUE
                // An empty key followed by 0x09 ends the AMF object.
                WriteAmfString("");             // PACKAGEARR KEY length
                WriteUInt08(Constants.AmfEndOfObject);              // PACKAGEARR MARKER (0x09 means end of object)
                long s2 = Position;

                // metadata header filling
                uint size = (uint)(s2 - s1);
                // Seek back to patch the data size, then return to the end of the body.
                Position = s0;
                WriteUInt24(size);      // METADATADATASIZE
                Position = s2;
                // PreviousTagSize is the body length plus the 11-byte tag header.
                WriteUInt32(size + 11); // PREVIOUSTAGESIZE
            }
            
            // Write Avcc header
            {
                WriteUInt08(FlvTagType.Video);     // TAGTYPE (0x09 == 9: video)
                long s0 = Position;
                WriteUInt24(0);        // DATASIZE
                WriteUInt24(0);        // TIMESTAMP
                WriteUInt08(0);        // TIMESTAMP (EXTENTED)
                WriteUInt24(0);        // STREAMID

                // DATASIZE counts from here: 1 frame/codec byte, 1 packet-type byte, 3 composition
                // bytes, then the avcC record.
                long s2 = Position;
                WriteUInt08(0x17);     // VIDEODATA - FRAMETYPE (0x1 == 1: keyframe) & FlvHelper.VideoCodec (0x7 == 7: AVC) => FRAMETYPE (4bits) | CODECID (4bits)
                WriteUInt08(0x00);     // VIDEODATA - AVCPACKETTYPE (0x0 == 0: AVC sequence header)
                WriteUInt24(0);        // VIDEODATA - COMPOSITIONTIME

                // fill the avcc at this time
                WriteAvcc(header.DecoderParams);

                // tag header filling
                uint size = (uint)(Position - s2);
                Position = s0;
                WriteUInt24(size);     // DATASIZE
                // After the 3-byte size field, skipping 7 header bytes plus size lands on the end
                // of the payload.
                Position = Position + size + 7;
                WriteUInt32(size + 11);// PREVIOUSTAGESIZE
            }
        }



        /// <summary>
        /// Write a packet
        /// </summary>
        /// <param name="packet">Packet to be written</param>
        public void WritePacket(FlvPacket packet)
        {
            // see header
            WriteUInt08(FlvTagType.Video);     // TAGTYPE (0x09 == 9: video)

            // The low nibble 7 is the AVC codec id. The high nibble is 1 for a keyframe and 2 for
            // an inter frame, so a keyframe gives 0x17 and an inter frame 0x27.
            int frameTypeAndCodecId = 7;
            frameTypeAndCodecId |= packet.IsKeyFrame ? 1 << 4 : 1 << 5;   // see header

            // see flv spec, data size = Frame payload size + 1 (video data header)
            //                         + 4 * nb Nal units (video data header) (4 bytes for size)
            //                         + bytes count for each Nal unit
            int videoDataSize = packet.NalUnits.Sum(nalUnit => nalUnit.Length) + 4 * packet.NalUnits.Count;

            // Add 5 for the frame/codec byte, the packet-type byte and the 3-byte composition
            // time. For example, two NAL units of 100 and 20 bytes give 128 + 5 = 133.
            WriteUInt24((uint)videoDataSize + 5);  // DATASIZE
            WriteUInt24(packet.Timestamp);  // TIMESTAMP
            // The extended byte carries timestamp bits 24 to 30, masked to 7 bits.
            WriteUInt08((byte)((packet.Timestamp >> 24) & 0x7F));  // TIMESTAMP (EXTENTED)
            WriteUInt24(0);        // STREAMID

            WriteUInt08((byte)frameTypeAndCodecId);   // FRAMETYPE (0x1 == 1: keyframe - 0x2 = 2: intraframe) & CODECID (0x7 == 7: AVC) => FRMAETYPE (4bits) | CODECID (4bits)
            // AVC packet type 1 marks NAL unit data, as opposed to 0 for the sequence header and 2
            // for end of sequence.
            WriteUInt08(1);   // see Flv spec
            WriteUInt24(0);   // COMPOSITIONTIME

            uint nalSize = 0;
            foreach (byte[] nalUnit in packet.NalUnits)
            {
                // see Avc Nalu length, 4 bytes for length are needed
                WriteUInt32((uint)nalUnit.Length);
                Write(nalUnit, nalUnit.Length);

                // each nal units also store the 4 bytes used for length
                nalSize = nalSize + (uint)(nalUnit.Length + 4);
            }

            // see flv spec (FlashVideo spec.c.pdf) new size = Nalu size + size for the video data header + packet size (minus 4 bytes)
            WriteUInt32(nalSize + 5 + 11);
        }

        /// <summary>
        /// Writes an empty AVC end-of-sequence tag with a 5-byte body, so its PreviousTagSize is
        /// 16.
        /// </summary>
        public void WriteTrailer(uint timestamp) 
        {
            // see header
            WriteUInt08(FlvTagType.Video);     // TAGTYPE (0x09 == 9: video)

            WriteUInt24(5);        // DATASIZE
            WriteUInt24(timestamp);// TIMESTAMP
            WriteUInt08((byte)((timestamp >> 24) & 0x7F));    // TIMESTAMP (EXTENTED)
            WriteUInt24(0);        // STREAMID

            WriteUInt08(0x17);     // VIDEODATA - FRAMETYPE (0x1 == 1: keyframe) & FlvHelper.VideoCodec (0x7 == 7: AVC) => FRAMETYPE (4bits) | CODECID (4bits)
            WriteUInt08(2);        // VIDEODATA - AVCPACKETTYPE (0x2 == 2: AVC end of sequence header)     
            WriteUInt24(0);        // MEDIADATA - COMPOSITIONTIME

            WriteUInt32(5 + 11);   // PREVIOUSTAGESIZE
        }

        /// <summary>
        /// Basic Write function that writes a fixed size of data to the stream
        /// </summary>
        /// <param name="buffer">Input data to be written</param>
        /// <param name="length">Length of the current input data</param>
        private void Write(byte[] buffer, int length)
        {
            if (length == 0) { return; };

            int offset = 0;

            // Loops until every byte is written; a zero or oversized count throws to avoid looping
            // forever.
            while (length != 0)
            {
                int count = WritePartial(buffer, offset, length);
                if (count == 0 || count > length)
                {
                    throw new Exception("ERROR_INTERNAL");
                }
                length -= count;
                offset += count;
            }
            return;
        }

        private void WriteAmfDouble(double value) 
        {
            WriteUInt08(0x00);  // METADATATYPE (0x00 == 0: double)
            WriteDouble(value);
        }

        private void WriteAmfString(string value) 
        {
            // The 16-bit prefix is the character count, not the UTF-8 byte count, so the two agree
            // only for ASCII keys.
            WriteInt16((short)value.Length);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
            Write(bytes, bytes.Length);
        }

        /// <summary>
        /// Write the "AVSodec sequence header/codec init" aka avcc
        /// </summary>
        /// <param name="decoderParams">Decoder Params</param>
        private void WriteAvcc(Tuple<byte[], byte[]> decoderParams)
        {

            byte[] sps = decoderParams.Item1;
            byte[] pps = decoderParams.Item2;

            // see H.264 spec. (avcc)
            WriteUInt08(0x01);     // Version 
            // SPS bytes 1 to 3 are profile_idc, constraint flags and level_idc, which follow the
            // NAL header byte at index 0.
            WriteUInt08(sps[1]);   // Profile
            WriteUInt08(sps[2]);   // Compatibility
            WriteUInt08(sps[3]);   // Level
            // 0xFF sets lengthSizeMinusOne to 3, matching the 4-byte NAL length prefixes written
            // by WritePacket.
            WriteUInt08(0xFF);     //6 bits reserved (111111) + 2 bits nal-1 size(11)
            WriteUInt08(0xE1);     //3 bits reserved (111) + 5 bits number of sps (1)

            // SPS and PPS lengths must fit in 16 bits, because the cast drops any higher bits.
            WriteUInt16((ushort)sps.Length);  //sps length
            Write(sps, sps.Length);

            WriteUInt08(1);        // Num pps  (aka only one PPS)

            WriteUInt16((ushort)pps.Length);  //pps length
            Write(pps, pps.Length);
        }

        private void WriteDouble(double value)
        {
            byte[] buffer = new Byte[8];
            FlvHelper.BytesFromDoubleBE(buffer, value);
            Write(buffer, 8);
        }

        private void WriteInt16(short value)
        {
            WriteUInt16((ushort)value);
        }

        /// <summary>
        ///     Partial write function calls the write on the underlying stream and get a partial
        ///     result
        ///     Perform partial write because it might be case where the internal buffer of 
        ///     fileoutput gets full really quickly, therefore fileoutput can fail when user 
        ///     tries to write # of data in one go
        ///     Design is that the caller is expected to call PartialWrite one or more times, 
        ///     depending on the return values, to write all of its data.
        ///     Every PartialWrite will need to check the state of the current writer before
        ///     calling write
        /// </summary>
        /// <param name="buffer">Buffer to be written</param>
        /// <param name="offset">Offset location in buffer where data is supposed to be written</param>
        /// <param name="count">Bytes of data be written</param>
        /// <returns>Size of data written</returns>
        private int WritePartial(byte[] buffer, int offset, int count)
        {
            // Stream.Write either writes everything or throws, so the full count is returned.
            m_stream.Write(buffer, offset, count);
            return count;
        }

        private void WriteUInt08(byte value)
        {
            Write(new[] { value }, 1);
        }

        private void WriteUInt16(ushort value)
        {
            byte[] buffer = new Byte[2];
            FlvHelper.BytesFromUInt16BE(buffer, value);
            Write(buffer, 2);
        }

        private void WriteUInt24(uint value)
        {
            byte[] buffer = new Byte[3];
            FlvHelper.BytesFromUInt24BE(buffer, value);
            Write(buffer, 3);
        }

        private void WriteUInt32(uint value)
        {
            byte[] buffer = new Byte[4];
            FlvHelper.BytesFromUInt32BE(buffer, value);
            Write(buffer, 4);
        }
    }
}
