using System;
using Lantedor.Mobile.Common.Ccr;


namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Notification indicating the streaming of a camera must be stopped.
    /// </summary>
    [Serializable]
    public sealed class StopCameraStreamingNotification
    {
        /// <summary>
        /// The identifier of the camera streaming to stop.
        /// </summary>
        public Guid CameraId { get; private set; }

        /// <summary>
        /// Notification constructor.
        /// </summary>
        public StopCameraStreamingNotification(Guid cameraId)
        {
            // The id is stored as given; an empty Guid is not rejected here.
            CameraId = cameraId;
        }
    }
}
