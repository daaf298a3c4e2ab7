namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    using Lantedor.Mobile.Core.Attributes;

    /// <summary>
    /// WARNING: These values is used for sharpmonotouch <see cref="CameraTileStateConverter"/>.
    /// Explicit values were set. If you add or remove value here keep this in mind!
    /// </summary>
    [Ignore]
    public enum CameraTileStateType
    {
        /// <summary>
        /// Numbers are explicit because a platform converter maps them, so existing values must
        /// keep their numbers and new states must take unused ones.
        /// </summary>
        None = 0,
        Contacting = 1,
        Starting = 2,
        Buffering = 3,
        Streaming = 4,
        CameraOffline = 5,
        ConnectedWaiting = 6,
        NoVideo = 7,
        CameraBlocked = 8,
        EndReached = 9,
        Stopped = 10,
        Error = 11,
    }
}
