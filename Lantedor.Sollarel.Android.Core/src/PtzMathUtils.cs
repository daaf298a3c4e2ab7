namespace Lantedor.Sollarel.Android.Core
{
  using System;
  using System.Drawing;

  /// <summary>
  /// Math utils functions collection
  /// </summary>
  public static class PtzMathUtils
  {
    /// <summary>
    /// Pan and tilt speed multiplier, this is to calibrate.
    /// </summary>
    public const int PanTiltSpeedCalibration = 30;

    /// <summary>
    /// Zoom speed calibration.
    /// </summary>
    public const int ZoomSpeedCalibration = 75;

    /// <summary>
    /// Gets the distance between two points.
    /// </summary>
    /// <param name="point1">The first point.</param>
    /// <param name="point2">The second point.</param>
    public static float GetDistanceBetweenPoints(Point point1, Point point2)
    {
      // The names say "square", but these are absolute distances along each axis; the squaring
      // happens below.
      int squareX = Math.Abs(point1.X - point2.X);
      int squareY = Math.Abs(point1.Y - point2.Y);

      return (float)Math.Sqrt(squareX * squareX + squareY * squareY);
    }

    /// <summary>
    /// Gets the pan and tilt speed.
    /// </summary>
    /// <param name="ptzSurface">The PTZ surface.</param>
    /// <param name="finger">The finger.</param>
    /// <returns></returns>
    public static Tuple<int, int> GetPanTiltSpeed(Rectangle ptzSurface, ScreenPointerMovement finger)
    {
      // Integer division truncates toward zero. Example: a 100 px drag on a 1000 px wide surface
      // gives 100*30/1000 = 3. Tilt is negated so that dragging up gives a positive value. A
      // zero-sized surface throws DivideByZeroException.
      int panSpeed = (finger.EndPosition.X - finger.StartPosition.X) * PanTiltSpeedCalibration / ptzSurface.Width;
      int tiltSpeed = -1 * (finger.EndPosition.Y - finger.StartPosition.Y) * PanTiltSpeedCalibration / ptzSurface.Height;

      return new Tuple<int, int>(panSpeed, tiltSpeed);
    }

    /// <summary>
    /// Gets the zoom velocity.
    /// </summary>
    /// <param name="ptzSurface">The PTZ surface.</param>
    /// <param name="finger1">The finger1.</param>
    /// <param name="finger2">The finger2.</param>
    /// <returns></returns>
    public static int GetZoomSpeed(Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
    {
      var distanceStart = GetDistanceBetweenPoints(finger1.StartPosition, finger2.StartPosition);
      var distanceEnd = GetDistanceBetweenPoints(finger1.EndPosition, finger2.EndPosition);

      var deltaDistance = (distanceEnd - distanceStart);

      var diagonalSize = (float)Math.Sqrt(ptzSurface.Width * ptzSurface.Width + ptzSurface.Height * ptzSurface.Height);

      // Positive when the fingers spread apart and negative when they pinch together. Example:
      // spacing growing by 250 px on a 600x800 surface (diagonal 1000) gives 250*75/1000 = 18.
      return (int)(deltaDistance * ZoomSpeedCalibration / diagonalSize);
    }
  }
}
