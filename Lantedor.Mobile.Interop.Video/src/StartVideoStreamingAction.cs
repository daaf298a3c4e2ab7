using System;
using System.Globalization;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Messages;


namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Action that starts a streaming for a specific type of stream.
    /// </summary>
    public class StartVideoStreamingAction : ActionMessage<string, VideoException>
    {
        /// <summary>
        /// Placeholder 0 is the stream kind and placeholder 1 the camera id, both filled by
        /// ToLogString.
        /// </summary>
        internal const string LogStringFormat = "StartVideoStreamingAction {0} CameraId={1}";

        /// <summary>
        /// StartTime
        /// </summary>
        public DateTime? StartTime { get; private set; }

        /// <summary>
        /// VideoStreamer
        /// </summary>
        public IVideoStreamer VideoStreamer { get; private set; }

        /// <summary>
        /// STT initialization constructor.
        /// </summary>
        /// <param name="videoStreamer">The video streamer.</param>
        public StartVideoStreamingAction(IVideoStreamer videoStreamer)
            : this(videoStreamer, null)
        {
        }

        /// <summary>
        /// STT initialization constructor.
        /// </summary>
        /// <param name="videoStreamer">The video streamer.</param>
        /// <param name="startTime">The start time of the streaming; <c>null</c> for streaming live feed.</param>
        public StartVideoStreamingAction(IVideoStreamer videoStreamer, DateTime? startTime)
        {
            // The streamer is required because the log string reads its camera id; a null here
            // would only fail later, inside logging.
            if (videoStreamer == null)
            {
                throw new ArgumentNullException("videoStreamer");
            }

            VideoStreamer = videoStreamer;
            // A null start time means the live feed; any value requests playback from that time.
            StartTime = startTime;
        }

        /// <summary>
        /// Gets the log message to use by default when calling Log() in ToString().
        /// </summary>
        /// <returns>Returns a string representation for use in logging.</returns>
        protected override string ToLogString()
        {
            // The first placeholder is "Playback" whenever a start time was given and "Live"
            // otherwise, so log lines tell the two stream kinds apart without printing the time
            // itself.
            return string.Format(CultureInfo.InvariantCulture, LogStringFormat, StartTime.HasValue ? "Playback" : "Live", VideoStreamer.CameraGuid);
        }
    }
}
