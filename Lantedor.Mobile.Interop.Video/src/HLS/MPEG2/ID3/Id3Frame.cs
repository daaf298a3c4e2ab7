/*
 * Builds the bytes of one ID3 frame wrapped in a tag of its own. RenderTag calls RenderFrame,
 * which gets the frame body from the subclass through RenderFrameFields, stores its length in
 * FrameSize and only then renders the frame header of id, syncsafe size and flags. The tag header
 * is then written with the syncsafe length of header plus body, and Version is fixed at 4.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2.ID3
{
    public abstract class Id3Frame
    {
        byte[] m_frameId;

        /// <summary>
        /// The id bytes are copied verbatim to the front of the frame header, so a four-byte id
        /// such as TXXX gives the ten-byte frame header.
        /// </summary>
        protected Id3Frame(byte[] frameId)
        {
            if (frameId == null)
                throw new ArgumentNullException("frameId");

            m_frameId = frameId;
            Version = 4;
        }

        /// <summary>
        /// Render an ID3 Tag containing only 1 frame
        /// </summary>
        /// <returns></returns>
        public byte[] RenderTag()
        {
            var frameBytes = RenderFrame();
            // Ten tag header bytes in order: the three letters, version, revision, flags and a
            // four-byte size.
            var tagHeader = new byte[10];
            var writer = new BitWriter(tagHeader);
            writer.Write(8, (byte)'I');
            writer.Write(8, (byte)'D');
            writer.Write(8, (byte)'3');
            writer.Write(8, Version);
            writer.Write(8, (byte)0); // Revision
            writer.Write(8, (byte)0); // Flags: no unsync, no extended header
            // The tag size is written as a 32-bit syncsafe count of the frame bytes.
            writer.Write(32, ToSyncSafe((uint)(frameBytes.Length)));
            writer.Align();
            List<byte> output = new List<byte>();
            output.AddRange(tagHeader);
            output.AddRange(frameBytes);
            return output.ToArray();
        }

        private byte[] RenderFrame()
        {
            var frameFields = RenderFrameFields();
            // FrameSize has to be set before RenderFrameHeader runs because the header writes it;
            // swapping these steps would emit the previous or zero size.
            FrameSize = frameFields.Length;
            var headerBytes = RenderFrameHeader();
            List<byte> output = new List<byte>();
            output.AddRange(headerBytes);
            output.AddRange(frameFields);
            return output.ToArray();
        }

        protected byte[] RenderFrameHeader()
        {
            // 10bytes header
            List<byte> bytes = new List<byte>();
            bytes.AddRange(m_frameId);
            var frameHeader = new byte[6];
            var writer = new BitWriter(frameHeader);
            writer.Write(32, ToSyncSafe((uint)FrameSize)); // 4B frame size excluding the header
            writer.Write(16, (ushort)Flags); // 2B flags
            writer.Align();
            bytes.AddRange(frameHeader);
            return bytes.ToArray();
        }

        private static uint ToSyncSafe(uint value)
        {
            // Spreads a 28-bit value over four bytes of seven bits each with every top bit clear,
            // e.g. 200 (0xC8) becomes 0x148: the low seven bits 0x48 stay and bit 7 moves up to
            // bit 8. Bits above bit 27 are dropped.
            return (value & 0x7F) | ((value & 0x3F80) << 1) | ((value & 0x1FC000) << 2) | ((value & 0xFE00000) << 3);
        }

        protected abstract byte[] RenderFrameFields();

        #region Properties

        /// <summary>
        /// Overwritten by each RenderFrame, so a value set from outside only lasts until the next
        /// render.
        /// </summary>
        public int FrameSize { get; set; }

        public Id3FrameFlags Flags { get; set; }

        public byte Version { get; private set; }

        #endregion
    }
}
