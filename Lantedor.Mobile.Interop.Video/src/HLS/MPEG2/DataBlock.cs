using System;
    
namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Block of media data with its time stamps
    /// </summary>
    public class DataBlock
    {
        /// <summary>
        /// Leaves Buffer null for callers that attach their own array.
        /// </summary>
        public DataBlock()
        {
        }

        /// <summary>
        /// Length stays 0; callers set it to the count of valid bytes, which may be below
        /// Buffer.Length.
        /// </summary>
        public DataBlock(int bufferSize)
        {
            Buffer = new byte[bufferSize];
        }

        /// <summary>
        /// Data buffer
        /// </summary>
        public byte[] Buffer;
        /// <summary>
        /// Decoding time stamp
        /// </summary>
        public long Dts;
        /// <summary>
        /// Various data block flags
        /// </summary>
        public DataBlockFlags Flags;
        /// <summary>
        /// Length of actual data in buffer
        /// </summary>
        public long Length;
        /// <summary>
        /// Presentation time stamp
        /// </summary>
        public long Pts;
    }
}
