/*
 * Packs pan, tilt and zoom values into two integers. Each value is scaled to fixed point and
 * truncated. The pan and tilt signs move into the top two bits of the zoom word, and their
 * magnitudes share the first word as 16-bit halves.
 */
using System;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Helper class that contains methods used by the PtzCoordinatesManager.
    /// </summary>
    internal class PtzCoordinatesManagerHelpers
    {
        #region Constants

        /// <summary>
        /// Scale factors: a pan of 1.5 becomes 150 units; a zoom of 0.25 becomes 2500 units.
        /// </summary>
        public const float PtzPanPrecision = 100f;

        /// <summary>
        /// 36000 fits in the 16 bits FormatArgument gives each half.
        /// </summary>
        public const float PtzPanRangeMax = 36000f;

        public const float PtzTiltPrecision = 100f;

        public const float PtzTiltRangeMax = 36000f;

        public const float PtzZoomPrecision = 10000f;

        #endregion

        #region Public Methods

        /// <summary>
        /// Example: pan -12.5, tilt 5.5, zoom 0.25 give intPan -1250, intTilt 550, intZoom 2500.
        /// The negative pan sets bit 31 of argument2, and argument1 is 550 | (1250 &lt;&lt; 16).
        /// </summary>
        public static void ConvertPtzArgument(double pan, double tilt, double zoom, out int argument1, out int argument2)
        {
            int intPan = (int)(pan * PtzPanPrecision);
            int intTilt = (int)(tilt * PtzTiltPrecision);
            int intZoom = (int)(zoom * PtzZoomPrecision);

            // Clears the two top bits so they carry only the pan and tilt signs.
            intZoom &= 0x3fffffff;
            if (intPan < 0)
                intZoom |= unchecked((int)0x80000000);
            if (intTilt < 0)
                intZoom |= 0x40000000;

            // Math.Abs(int.MinValue) throws OverflowException, so that value is mapped to 0
            // instead.
            if (intPan != int.MinValue)
                intPan = Math.Abs(intPan);
            else
                intPan = 0;
            if (intTilt != int.MinValue)
                intTilt = Math.Abs(intTilt);
            else
                intTilt = 0;

            argument1 = FormatArgument(intTilt, intPan);
            argument2 = intZoom;
        }

        public static int FormatArgument(double lowPart, double highPart)
        {
            // The low part is masked to 16 bits; bits of the high part above bit 15 shift out of
            // the int.
            return ((int)lowPart & 0xffff) | ((int)highPart << 16);
        }

        #endregion
    }
}
