using System;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Represents the type of data.
    /// </summary>
    [Flags]
    public enum DataBlockFlags
    { 
        /// <summary>
        /// Powers of two so several flags combine in one value, e.g. TypeI|EndOfFrame is 66.
        /// </summary>
        Discontinuity    = 1,
        TypeI            = 2,
        TypeP            = 4,
        TypeB            = 8,
        TypePB           = 16,
        Header           = 32,
        EndOfFrame       = 64,
        NoKeyFrame       = 128,
        EndOfSequence    = 256,
        /// <summary>
        /// Marks a block carrying a clock reference.
        /// </summary>
        Clock            = 512,
        Scrambled        = 1024,
        Preroll          = 2048,
        Corrupted        = 4096,
        TopFieldFirst    = 8192,
        BottomFieldFirst = 16384,
        /// <summary>
        /// Key frame: the muxer reads key frames through TypeI.
        /// </summary>
        Key              = TypeI,
        /// <summary>
        /// Frame carrying its own PTS and DTS, not a key frame.
        /// </summary>
        PtsDts           = 32768,
    };
}
