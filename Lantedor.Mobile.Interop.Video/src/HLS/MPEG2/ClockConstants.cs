namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    public static class ClockConstants
    {
        /// <summary>
        /// Timestamps at or below this value count as invalid throughout SystemClock.
        /// </summary>
        public static int TsInvalid = 0;            /* must be 0 */

        /// <summary>
        /// All clock values are in microseconds.
        /// </summary>
        public static int ClockFreq = 1000000;      /* base clock frequency 1MHz */

        /* Fixed PTS delay */
        public static long DefaultPtsDelay = 3 * ClockFreq / 10; /* PTS arrives at least 300 msec after data */

        /* Amount by which the decoder will output before schedule - used for
           bodus video (see [CHANGE_BXX860]). */
        public static long DecoderBodusVideoDelay = 30 * DefaultPtsDelay;

        public static int Ts0Dts = 1;               /* if 0 cr_prime initialise on PTS and PCR_refresh ok */

        public static int InputClockLateCount = 3;       /* nmb of late values kept for estimation of jitter */

        public static long InputPtsDelayMax = 60000000;  /* usec - max delay at input */

        /// <summary>
        /// The 90kHz note does not match this value, which SystemClock compares directly against
        /// stream microseconds.
        /// </summary>
        public static int CrMaxGap = 22222222;      /* 20 sec in 90kHz clock ticks */
        public static int CrMeanPtsGap = 300000;    /* .3 sec (inverval from a packet with a PTS and the corresponding syncrero) */

        public static int ClockJitter = 5 * ClockFreq / 1000; /* 5 msec permitted delay without skipping */

        /// <summary>
        /// The buffering duration grows by 48/256 of the stream advance, rounded up by adding 255
        /// before the divide by 256.
        /// </summary>
        public static int CBufferingRate = 48;      //48/256 => it is a binary scaled number - always add 255 before rounding
        public static int CBufferingTarget = 100000;// in usec

        /// <summary>
        /// Rates are per mille of natural speed: 1000 is 1x, 2000 is 2x.
        /// </summary>
        public static int InputRateDefault = 1000;  // rate when playing at natural rate
        public static int InputRateMin = 32;        // lowest rate at which we can play (rate >= minimum)
        public static int InputRateMax = 32000;     // maximal rate at which we can play (rate <= maximum)
    }
}
