using System;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Carries one video frame with a UTC timestamp. DateTime.MinValue is accepted with any Kind,
    /// so it can mark a frame with no time.
    /// </summary>
    public class VideoFrameContent
    {
        public VideoFrameContent(byte[] data, DateTime dateTime ) : this(data, dateTime, false)
        {
        }

        public VideoFrameContent(byte[] data, DateTime dateTime, bool needValidation)
        {
            // Only MinValue skips the UTC check, so local or unspecified times fail before any
            // field is set.
            if(dateTime != DateTime.MinValue && dateTime.Kind != DateTimeKind.Utc)
                throw new ArgumentException("dateTime param must be utc", "dateTime");

            Data = data;
            DateTime = dateTime;
            // Plain frames default to false; encoded subclasses always pass true.
            VideoFrameToValidate = needValidation;
        }

        public byte[] Data { get; private set; }
        public DateTime DateTime { get; internal set; }

        public bool VideoFrameToValidate { get; private set; }

        /// <summary>
        /// Used by stream starter to detect if a VideoFrameContent packet is the first frame of the stream
        /// For example: First I-Frame in periodic HTTP streaming
        /// </summary>
        public bool IsNewSequence { get; set; }

        /// <summary>
        /// Used by stream starter to detect if a VideoFrameContent packet is from playback frame
        /// </summary>
        public bool IsPlaybackFrame { get; set; }
    }
}
