using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mobile.Interop.Video;
using Lantedor.Mobile.Interop.Video.HLS.MPEG2;
using Xunit;

namespace Lantedor.Server.Tests.MobileInteropVideo
{
    /// <summary>The HLS segments: H.264 frames muxed into MPEG-2 transport stream packets.</summary>
    public class TransportStreamTests
    {
        [Fact]
        public void MuxedFramesParseAsMpeg2TransportStream()
        {
            var packets = new List<byte[]>();
            var video = new Input { ESFormat = new ESFormat { Category = EsFormatCategory.Video, Codec = Codec.H264 } };
            var muxer = new Mpeg2TsMuxer();
            muxer.AddStream(video);
            muxer.RegisterForPacketEvents(frame => packets.AddRange(frame.DataBlocks.Select(block => block.Buffer)));

            for (int i = 0; i < 30; i++)
            {
                // An Annex B access unit: start code, then an IDR (key) or non-IDR slice of a few packets.
                bool key = i % 10 == 0;
                // A 3000-byte key frame spans several 188-byte packets. The other sizes differ per
                // frame.
                byte[] frame = new byte[key ? 3000 : 700 + i];
                frame[3] = 1;
                // NAL header byte: the low five bits give the unit type. 0x65 is type 5 (IDR) and
                // 0x41 is type 1 (non-IDR).
                frame[4] = (byte)(key ? 0x65 : 0x41);
                // PTS equals DTS, so frames are presented in decoding order. Each frame is spaced
                // the same amount after the previous one.
                video.Fifo.Enqueue(new DataBlock
                {
                    Buffer = frame,
                    Flags = key ? DataBlockFlags.Key : DataBlockFlags.PtsDts,
                    Dts = 1000 + i * 66666,
                    Pts = 1000 + i * 66666,
                });
                muxer.OnData();
            }

            Assert.NotEmpty(packets);
            Assert.All(packets, p => Assert.True(p.Length == 188 && p[0] == 0x47, "TS packet of 188 bytes with sync byte"));

            // PAT (PID 0) names the PMT, whose section CRC is checked like a demuxer does.
            byte[] pat = Section(packets.First(p => Pid(p) == 0));
            Assert.Equal(0, pat[0]);
            // Running CRC-32/MPEG-2 over a section including its own CRC gives 0. section_length
            // counts bytes after the length field, so 3 more bytes (table id and the two length
            // bytes) are added.
            Assert.Equal(0u, Crc32Mpeg2(pat, SectionLength(pat) + 3));
            // Skips the 8-byte PAT header and the 2-byte program number. The PID is 13 bits: the
            // low 5 bits of byte 10, then byte 11.
            int pmtPid = ((pat[10] & 0x1f) << 8) | pat[11];

            byte[] pmt = Section(packets.First(p => Pid(p) == pmtPid));
            Assert.Equal(2, pmt[0]);
            Assert.Equal(0u, Crc32Mpeg2(pmt, SectionLength(pmt) + 3));
            // program_info_length is 12 bits. The program's descriptors take that many bytes after
            // the fixed 12-byte header.
            int programInfoLength = ((pmt[10] & 0x0f) << 8) | pmt[11];
            int es = 12 + programInfoLength;
            // 0x1B is the stream type for H.264 video.
            Assert.Equal(0x1B, pmt[es]);
            int videoPid = ((pmt[es + 1] & 0x1f) << 8) | pmt[es + 2];

            // Each video PES starts in a packet with the unit start flag: start code, stream id 0xE0 and a PTS.
            var pesStarts = packets.Where(p => Pid(p) == videoPid && (p[1] & 0x40) != 0).Select(Payload).ToList();
            Assert.True(pesStarts.Count >= 10, "one PES per frame");
            Assert.All(pesStarts, pes =>
            {
                Assert.Equal(new byte[] { 0, 0, 1, 0xE0 }, pes.Take(4).ToArray());
                // Byte 7 is the second PES flags byte. Bit 0x80 there is the PTS flag.
                Assert.True((pes[7] & 0x80) != 0, "PTS present");
            });
            var continuity = packets.Where(p => Pid(p) == videoPid).Select(p => p[3] & 0x0f).ToList();
            for (int i = 1; i < continuity.Count; i++)
            {
                // The 4-bit continuity counter rises by one per packet of a PID and wraps from 15
                // to 0.
                Assert.Equal((continuity[i - 1] + 1) & 0x0f, continuity[i]);
            }
        }

        private static int Pid(byte[] packet)
        {
            // For example, bytes 0x41 0x00 give PID 0x100.
            return ((packet[1] & 0x1f) << 8) | packet[2];
        }

        private static byte[] Payload(byte[] packet)
        {
            int start = 4;
            // Adaptation field present: its first byte is its length. The payload starts 4 + 1 +
            // that length bytes in.
            if ((packet[3] & 0x20) != 0)
            {
                start += 1 + packet[4];
            }
            return packet.Skip(start).ToArray();
        }

        private static byte[] Section(byte[] packet)
        {
            byte[] payload = Payload(packet);
            // A PSI section starts after the pointer field, which is one byte giving how many
            // bytes to skip first.
            return payload.Skip(1 + payload[0]).ToArray();
        }

        private static int SectionLength(byte[] section)
        {
            return ((section[1] & 0x0f) << 8) | section[2];
        }

        private static uint Crc32Mpeg2(byte[] data, int length)
        {
            // CRC-32/MPEG-2: start from all ones, polynomial 0x04C11DB7, most significant bit
            // first, no reflection and no final xor.
            uint crc = 0xffffffff;
            for (int i = 0; i < length; i++)
            {
                crc ^= (uint)data[i] << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04c11db7 : crc << 1;
                }
            }
            return crc;
        }
    }
}
