// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Ptz): reads the on-screen point and the zoom factor that
// the two integer arguments of a Center PTZ command carry.
using System;

namespace Lantedor.Sdk.Media.Ptz
{
    public static class PtzCoordinatesManagerHelpers
    {
        /// <summary>
        /// Reads a Center command's arguments as the mobile server packs them: argument1 = tilt*100 in its low 16 bits and
        /// pan*100 above them (the point in tenths of the picture); argument2 = zoom*10000 in its low 30 bits, the sign of
        /// pan in the top bit and the sign of tilt in the next. Gives x and y as fractions of the picture (0..1) and the
        /// zoom factor (1 when none).
        /// </summary>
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
