// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Ptz): packs an on-screen point and a zoom
// factor into the two integer arguments of a Center PTZ command, and reads them back.
using System;

namespace Lantedor.Sdk.Media.Ptz
{
    public static class PtzCoordinatesManagerHelpers
    {
        /// <summary>
        /// pan and tilt are the point in tenths of the picture (0..10, 5 is the centre), zoom is the factor to zoom by.
        /// argument1 = tilt*100 in its low 16 bits and pan*100 above them; argument2 = zoom*10000 in its low 30 bits,
        /// the sign of pan in the top bit and the sign of tilt in the next.
        /// </summary>
        public static void ConvertPtzArgument(double pan, double tilt, double zoom, out int argument1, out int argument2)
        {
            int intPan = (int)(pan * 100);
            int intTilt = (int)(tilt * 100);
            argument2 = ((int)(zoom * 10000) & 0x3fffffff) | (intPan < 0 ? unchecked((int)0x80000000) : 0) | (intTilt < 0 ? 0x40000000 : 0);
            argument1 = (Math.Abs(intTilt) & 0xffff) | (Math.Abs(intPan) << 16);
        }

        /// <summary>Reads arguments made by ConvertPtzArgument: x and y as fractions of the picture (0..1) and the zoom factor (1 when none).</summary>
        internal static void ReadPtzArgument(int argument1, int argument2, out double x, out double y, out double zoom)
        {
            x = ((argument1 >> 16) & 0xffff) / 1000.0 * (argument2 < 0 ? -1 : 1);
            y = (argument1 & 0xffff) / 1000.0 * ((argument2 & 0x40000000) != 0 ? -1 : 1);
            zoom = (argument2 & 0x3fffffff) / 10000.0;
            if (zoom <= 0)
            {
                zoom = 1;
            }
        }
    }
}
