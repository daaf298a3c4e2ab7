using System;
using System.Collections.Generic;
using Lantedor.Mobile.Interop.Video.HLS.MPEG2;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// HLS TS frame
    /// </summary>
    public class HlsTsFrame : EncodedVideoFrameContent
    {
        /// <summary>
        /// Data blocks in A/V ts frame
        /// </summary>
        public IEnumerable<DataBlock> DataBlocks { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HlsTsFrame"/>.
        /// </summary>
        /// <param name="list">Video and Audio Frames in Mpeg TS container</param>
        /// <param name="keyFrame">Key frame indicator</param>
        public HlsTsFrame(IEnumerable<DataBlock> list , bool keyFrame)
            : base( null , DateTime.MinValue,  keyFrame, null, false )
        {
            // The list is kept as given and read later, so changes to it stay visible through
            // DataBlocks.
            DataBlocks = list;
        }
    }
}
