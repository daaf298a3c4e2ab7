/*
 * Pairs raw image bytes with a capture time.
 */
using System;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class VideoFrameContent
    {
        public byte[] Data { get; private set; }

        public DateTime DateTime { get; private set; }

        public VideoFrameContent(byte[] data, DateTime dateTime)
        {
            // DateTime.MinValue is exempt so that frames without a timestamp can be built; any
            // other time whose Kind is not Utc throws.
            if (dateTime != DateTime.MinValue && dateTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("dateTime param must be utc", nameof(dateTime));
            }

            Data = data;
            DateTime = dateTime;
        }
    }
}
