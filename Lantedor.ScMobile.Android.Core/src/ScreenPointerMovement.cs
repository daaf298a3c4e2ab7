namespace Lantedor.ScMobile.Android.Core
{
    using System.Drawing;

    /// <summary>
    /// This class represents the movement the end user sequentially applied on the screen surface while a single pointer was down (finger touching the screen surface).
    /// </summary>
    public class ScreenPointerMovement
    {
        #region Properties

        #region Public

        /// <summary>
        /// The pointer's unique identifier.
        /// </summary>
        public int PointerId { get; private set; }

        /// <summary>
        /// The final position of the pointer in the screen space.
        /// </summary>
        public Point EndPosition { get; private set; }

        /// <summary>
        /// The initial position of the pointer in the screen space.
        /// </summary>
        public Point StartPosition { get; private set; }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The pointer ID is Android's per-gesture ID. It stays the same while the pointer's index
        /// in later events can change.
        /// </summary>
        public ScreenPointerMovement(int pointerId, Point startPosition)
        {
            this.PointerId = pointerId;
            this.StartPosition = startPosition;
            // The detector reads Point.Empty as no movement recorded yet, so a movement is only
            // measured after UpdateEndPosition.
            this.EndPosition = Point.Empty;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Update the pointer end position after a contacting movement.
        /// </summary>
        /// <param name="endPosition">The new point contained by the contacting movement.</param>
        public void UpdateEndPosition(Point endPosition)
        {
            // Each update overwrites the last, so only the latest position is kept, not the path.
            this.EndPosition = endPosition;
        }

        #endregion
    }
}
