// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Ptz): packs an on-screen point and a zoom
// factor into the two integer arguments of a Center PTZ command, and reads them back.
using System;

namespace Lantedor.Sdk.Media.Ptz
{
    public static class PtzCoordinatesManagerHelpers
    {
        /// <summary>
        /// x and y are in tenths of the picture (0..10, 5 is the centre), zoom is the factor to zoom by.
        /// horizontal = x*100 + 1000*round(zoom*10), vertical = y*100.
        /// </summary>
        public static void ConvertPtzArgument(double x, double y, double zoom, out int horizontal, out int vertical)
        {
            int clampedX = (int)Math.Round(Math.Max(0, Math.Min(10, x)) * 100);
            horizontal = Math.Min(clampedX, 999) + 1000 * (int)Math.Round(Math.Max(0, zoom) * 10);
            vertical = (int)Math.Round(Math.Max(0, Math.Min(10, y)) * 100);
        }

        /// <summary>Reads arguments made by ConvertPtzArgument: x and y as fractions of the picture (0..1) and the zoom factor (1 when none).</summary>
        internal static void ReadPtzArgument(int horizontal, int vertical, out double x, out double y, out double zoom)
        {
            x = (horizontal % 1000) / 1000.0;
            y = vertical / 1000.0;
            zoom = horizontal / 1000 / 10.0;
            if (zoom <= 0)
            {
                zoom = 1;
            }
        }
    }
}
