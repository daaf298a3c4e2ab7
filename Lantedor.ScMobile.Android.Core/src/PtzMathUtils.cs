namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Utility class containing math operations used for complex PTZ (Pan, Tilt and zoom) gestures.
    /// </summary>
    public static class PtzMathUtils
    {
        #region Constants

        /// <summary>
        /// Pan and Tilt command speed calibration value.
        /// </summary>
        public const int PanTiltSpeedCalibration = 100;

        /// <summary>
        /// Zoom command speed calibration value.
        /// </summary>
        /// <remarks>
        /// This speed value is not to be mixed with the PTZ IP camera lens speed. This speed value is calculated from a pinch gesture's to decide the move speed from the camera prior to initiating transmission.
        /// </remarks>
        public const int ZoomSpeedCalibration = 75;

        #endregion

        #region Public Methods

        /// <summary>
        /// Calculates the distance between two points in the 2D space.
        /// </summary>
        /// <param name="point1">First point to measures.</param>
        /// <param name="point2">Second point to measure.</param>
        /// <returns>The distance between the two points in the 2D space.</returns>
        public static float GetDistanceBetweenPoints(Point point1, Point point2)
        {
            var x = Math.Abs(point1.X - point2.X);
            var y = Math.Abs(point1.Y - point2.Y);

            return (float)Math.Sqrt((x * x) + (y * y));
        }

        /// <summary>
        /// Returns the suggested speed a pan and tilt movement should move the camera at.
        /// </summary>
        /// <param name="ptzSurface">The PTZ surface object used for pan tilt gestures computation.</param>
        /// <param name="finger">The object payload containing the pointer's movement.</param>
        /// <returns>The suggested value for pan and tilt speeds.</returns>
        /// <remarks>
        /// Speed value is a double containing X and Y axis value for horizontal and vertical movement speed space.
        /// </remarks>
        public static Tuple<int, int> GetPanTiltSpeed(Rectangle ptzSurface, ScreenPointerMovement finger)
        {
            // Speed is the drag as a percentage of the surface size, truncated toward zero by
            // integer division. Both positions lie inside the surface, so each axis falls in
            // -100..100. Example: a 200 px drag right on an 800 px wide surface gives 25, and a
            // 100 px drag down on a 600 px high surface gives -10000 / 600 = -16.
            int horizontalSpeed = ((finger.EndPosition.X - finger.StartPosition.X) * PanTiltSpeedCalibration) / ptzSurface.Width;
            // Screen Y grows downward, so the sign is flipped to make an upward drag positive.
            int verticalSpeed = (-1 * (finger.EndPosition.Y - finger.StartPosition.Y) * PanTiltSpeedCalibration) / ptzSurface.Height;

            return new Tuple<int, int>(horizontalSpeed, verticalSpeed);
        }

        /// <summary>
        /// Returns the suggested speed a zoom movement should move the camera at.
        /// </summary>
        /// <param name="ptzSurface">The PTZ surface object used for pan tilt gestures computation.</param>
        /// <param name="finger1">The first finger of the pinch gesture.</param>
        /// <param name="finger2">The second finger of the pinch gesture.</param>
        /// <returns>The suggested value for zoom speed increase (positive) or decrease (negative).</returns>
        /// <remarks>This value is calculated based on the distance of the diagonal of the PTZ surface. When the PTZ surface is not removed, this means the pinch gesture is calculated relative to the entire screen space. </remarks>
        public static int GetZoomSpeed(Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            var distanceStart = GetDistanceBetweenPoints(finger1.StartPosition, finger2.StartPosition);
            var distanceEnd = GetDistanceBetweenPoints(finger1.EndPosition, finger2.EndPosition);

            var distanceMovement = distanceEnd - distanceStart;
            // The diagonal is the largest distance between two in-bounds points, so the result
            // stays within -75..75. Example: a 600x800 surface has a diagonal of 1000. Fingers
            // moving from 200 px to 400 px apart give 200 * 75 / 1000 = 15, and pinching in gives
            // a negative value.
            var surfaceMaxSize = (float)Math.Sqrt(ptzSurface.Width * ptzSurface.Width + ptzSurface.Height * ptzSurface.Height);

            return (int)(distanceMovement * ZoomSpeedCalibration / surfaceMaxSize);
        }

        #endregion
    }
}
