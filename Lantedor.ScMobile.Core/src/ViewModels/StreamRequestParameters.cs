using Lantedor.ScMobile.Core.Common;
using System;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// Parameters for requesting Stream
    /// </summary>
    public class StreamRequestParameters
    {
        /// <summary>
        /// Camera id to request Stream
        /// </summary>
        public Guid CameraId { get; private set; }

        /// <summary>
        /// Start time to request stream, if <see langword="null"/> request live stream
        /// </summary>
        public DateTime? StartTime { get; private set; }

        /// <summary>
        /// Time zone Id of the start time. Can be <see langword="null"/>
        /// </summary>
        public string StartTimeTimeZoneId { get; private set; }

        /// <summary>
        /// Desired resolution of the stream
        /// </summary>
        public Size StreamResolution { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamRequestParameters"/> class with null start time.
        /// </summary>
        /// <param name="cameraId">Id of the camera to request stream</param>
        /// <param name="desiredResolution">Desired resolution of the stream.</param>
        public StreamRequestParameters(Guid cameraId, Size desiredResolution)
        {
            // Leaves StartTime and StartTimeTimeZoneId null, which marks this as a live stream
            // request.
            CameraId = cameraId;
            // Unlike the other properties, StreamResolution keeps a public setter, so the size can
            // change after construction.
            StreamResolution = desiredResolution;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamRequestParameters"/> class.
        /// </summary>
        /// <param name="cameraId">Id of the camera to request stream</param>
        /// <param name="startTime">Start time of the stream</param>
        /// <param name="startTimeTimeZoneId">StartTime time zone ID. Can be <see langword="null"/></param>
        /// <param name="desiredResolution">Desired resolution of the stream</param>
        public StreamRequestParameters(Guid cameraId, DateTime startTime, string startTimeTimeZoneId, Size desiredResolution)
        {
            CameraId = cameraId;
            // StartTime is always set here, so requests built this way ask for playback rather
            // than live video.
            StartTime = startTime;
            // The time zone may still be null, and nothing here checks it against StartTime's
            // Kind.
            StartTimeTimeZoneId = startTimeTimeZoneId;
            StreamResolution = desiredResolution;
        }
    }
}
