namespace Lantedor.Sollarel.Android.Core
{
  using System.Drawing;

  /// <summary>
  /// Class holding a pointer movement
  /// </summary>
  public class ScreenPointerMovement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenPointerMovement"/> class.
    /// </summary>
    /// <param name="pointerId">The pointer identifier, typically given by the MotionEvent handler.</param>
    /// <param name="startPosition">The start position (where a finger as first touched a given surface).</param>
    public ScreenPointerMovement(int pointerId, Point startPosition)
    {
      PointerId = pointerId;
      StartPosition = startPosition;
      // Point.Empty means no move has been reported yet. A real move to (0,0) looks the same.
      EndPosition = Point.Empty;
    }

    /// <summary>
    /// Gets the pointer id.
    /// </summary>
    /// <value>
    /// The pointer id.
    /// </value>
    public int PointerId { get; private set; }

    /// <summary>
    /// Gets the end position.
    /// </summary>
    /// <value>
    /// The end position.
    /// </value>
    public Point EndPosition { get; private set; }

    /// <summary>
    /// Gets the start position.
    /// </summary>
    /// <value>
    /// The start position.
    /// </value>
    public Point StartPosition { get; private set; }

    /// <summary>
    /// Updates the end position.
    /// </summary>
    /// <param name="endPosition">The end position.</param>
    public void UpdateEndPosition(Point endPosition)
    {
      EndPosition = endPosition;
    }
  }
}
