using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Lantedor.Mobile.Interop.Video.FLV;
using Xunit;

namespace Lantedor.Server.Tests.MobileInteropVideo
{
    /// <summary>The FLV stream of the web H.264 streamer: header, metadata, AVC tags and trailer.</summary>
    public class FlvTests
    {
        [Fact]
        public void StreamParsesAsFlvWithAvcTags()
        {
            byte[] sps = { 0x67, 0x42, 0xC0, 0x1E, 0xDA, 0x02 };
            byte[] pps = { 0x68, 0xCE, 0x3C, 0x80 };
            byte[] idr = { 0x65, 0x88, 0x84, 0x00, 0x21 };
            var memory = new MemoryStream();
            var flv = new FlvStream(memory);
            flv.WriteHeader(new FlvHeader(640, 480, 30, Tuple.Create(sps, pps)));
            flv.WritePacket(new FlvPacket(new ReadOnlyCollection<byte[]>(new[] { sps, pps, idr }), true, 33));
            flv.WritePacket(new FlvPacket(new ReadOnlyCollection<byte[]>(new[] { idr }), false, 0x01000042));
            flv.WriteTrailer(0x01000042);
            byte[] file = memory.ToArray();

            Assert.Equal("FLV", Encoding.ASCII.GetString(file, 0, 3));
            Assert.Equal(1, file[3]);
            // The data offset equals the 9-byte header length, and the first previous-tag size
            // after the header is always 0.
            Assert.Equal(9, BigEndian(file, 5, 4));
            Assert.Equal(0, BigEndian(file, 9, 4));

            // Tags: type, 24-bit size, 24-bit timestamp + extension byte, stream id 0, data, then the previous tag size.
            var tags = new List<Tuple<int, int, byte[]>>();
            int offset = 13;
            while (offset < file.Length)
            {
                int size = BigEndian(file, offset + 1, 3);
                // The extension byte holds bits 24 to 31 of the timestamp, so 0x01000042 only
                // round-trips if the writer fills it.
                int timestamp = BigEndian(file, offset + 4, 3) | (file[offset + 7] << 24);
                Assert.Equal(0, BigEndian(file, offset + 8, 3));
                tags.Add(Tuple.Create((int)file[offset], timestamp, file.Skip(offset + 11).Take(size).ToArray()));
                Assert.Equal(size + 11, BigEndian(file, offset + 11 + size, 4));
                offset += 11 + size + 4;
            }
            Assert.Equal(file.Length, offset);
            // FLV tag types: 18 is script data (metadata) and 9 is video.
            Assert.Equal(new[] { 18, 9, 9, 9, 9 }, tags.Select(t => t.Item1));

            byte[] metadata = tags[0].Item3;
            Assert.Equal(2, metadata[0]);
            Assert.Equal("onMetaData", Encoding.ASCII.GetString(metadata, 3, BigEndian(metadata, 1, 2)));
            // An AMF object ends with an empty name followed by the end marker 9.
            Assert.Equal(new byte[] { 0, 0, 9 }, metadata.Skip(metadata.Length - 3).ToArray());

            // AVC sequence header: key frame + AVC, packet type 0, then the decoder configuration record.
            byte[] sequenceHeader = tags[1].Item3;
            Assert.Equal(new byte[] { 0x17, 0, 0, 0, 0, 1, 0x42, 0xC0, 0x1E, 0xFF, 0xE1 }, sequenceHeader.Take(11).ToArray());
            Assert.Equal(sps, sequenceHeader.Skip(13).Take(BigEndian(sequenceHeader, 11, 2)).ToArray());
            // The 3 skipped bytes are the PPS count and the 16-bit PPS length.
            Assert.Equal(pps, sequenceHeader.Skip(13 + sps.Length + 3).ToArray());

            // NAL units: key frame then inter frame, each unit after its 32-bit length; timestamps kept.
            Assert.Equal(33, tags[2].Item2);
            // Packet type 1 is NAL units and the composition time is 0. The first length, 6, is
            // the SPS length.
            Assert.Equal(new byte[] { 0x17, 1, 0, 0, 0, 0, 0, 0, 6 }, tags[2].Item3.Take(9).ToArray());
            Assert.Equal(0x01000042, tags[3].Item2);
            Assert.Equal(new byte[] { 0x27, 1, 0, 0, 0, 0, 0, 0, 5 }.Concat(idr), tags[3].Item3);
            // Packet type 2 is the AVC end of sequence that the trailer writes.
            Assert.Equal(new byte[] { 0x17, 2, 0, 0, 0 }, tags[4].Item3);
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
