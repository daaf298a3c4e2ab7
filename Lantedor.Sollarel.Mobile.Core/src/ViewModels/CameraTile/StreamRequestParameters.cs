/*
 * Request settings for a camera stream: the camera id, the resolution and an optional start time
 * with its time zone id. The first constructor leaves StartTime and StartTimeTimeZoneId null, so a
 * null StartTime marks a request built without a start time. Only the resolution can be changed
 * after construction.
 */
using System;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class StreamRequestParameters
    {
        public Guid CameraId { get; private set; }

        public DateTime? StartTime { get; private set; }

        public string StartTimeTimeZoneId { get; private set; }

        public Size StreamResolution { get; set; }

        public StreamRequestParameters(Guid cameraId, Size streamResolution)
        {
            CameraId = cameraId;
            StreamResolution = streamResolution;
        }

        public StreamRequestParameters(Guid cameraId, DateTime startTime, string startTimeTimeZoneId, Size streamResolution)
        {
            CameraId = cameraId;
            StartTime = startTime;
            StartTimeTimeZoneId = startTimeTimeZoneId;
            StreamResolution = streamResolution;
        }
    }
}
