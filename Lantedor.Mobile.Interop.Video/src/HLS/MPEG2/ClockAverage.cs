/*
 * Keeps a running weighted average in integer arithmetic: Value is the quotient and Residue the
 * remainder of a sum scaled by Divider, so the remainder is carried into the next step instead of
 * being lost. Update blends the stored mean with each new sample, Rescale re-expresses the same
 * mean over a new divider, and Reset clears the mean, remainder and count.
 */
using System;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    public class ClockAverage
    {
        public ClockAverage(int divider)
        {
            if (divider <= 0)
                throw new ArgumentException("invalid divider");

            Divider = divider;
            Value = 0;
            Residue = 0;
            Count = 0;
        }

        public long Value { get; private set; }
        public int Residue { get; private set; }
        public int Count { get; private set; }
        public int Divider { get; private set; }

        /// <summary>
        /// see Clock_average_init
        /// </summary>
        /// <param name="divider"></param>
        public void Init(int divider)
        {
            Divider = divider;
            Reset();
        }

        /// <summary>
        /// see Clock_average_reset
        /// </summary>
        public void Reset()
        {
            Value = 0;
            Residue = 0;
            Count = 0;
        }

        /// <summary>
        /// see Clock_average_update
        /// </summary>
        /// <param name="value"></param>
        public void Update(long value)
        {
            // Weight c of the old mean is Count until it reaches Divider-1 and then stays there;
            // the new sample gets the remaining weight e. With Divider 10, Update(50) then gives c
            // 0, e 10, x 500, Value 50; Update(30) gives c 1, e 9, x 320, Value 32; Update(30)
            // again gives c 2, e 8, x 304, Value 30, Residue 4.
            int c = Math.Min(Divider - 1, Count);
            int e = Divider - c;
            long x = c * Value + e * value + Residue;

            Value = x / (Divider);
            Residue = (int)(x % (Divider));
            Count += 1;
        }

        /// <summary>
        /// see Clock_average_rescale
        /// </summary>
        /// <param name="divider"></param>
        public void Rescale(int divider)
        {
            if (divider <= 0)
                throw new ArgumentException("invalid divider");

            // Rebuilds the unscaled sum before dividing by the new divider, e.g. Value 32 with
            // Residue 4 at divider 10 is 324, which at divider 20 becomes Value 16, Residue 4.
            long v = Value * Divider + Residue;

            Divider = divider;
            Value = v / (Divider);
            Residue = (int)(v % (Divider));
        }
    }
}
