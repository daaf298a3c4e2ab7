/*
 * Reports that part of the video sequence was skipped; FromSeek is true only when the payload's
 * first byte is exactly 1.
 */
namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class VideoSequenceSkippedEvent : StreamEventBase
    {
        public const string TypeName = "videosequenceskipped";

        public override string EventTypeName
        {
            get { return TypeName; }
        }

        public bool FromSeek { get; private set; }

        public VideoSequenceSkippedEvent(bool fromSeek)
        {
            FromSeek = fromSeek;
        }
    }
}
