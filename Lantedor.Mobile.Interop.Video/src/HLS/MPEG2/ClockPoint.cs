/*
 * Pairs a stream clock value with a system clock value, both held as longs.
 */
namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    public struct ClockPoint
    {
        public long Stream;
        public long System;
    }
}
