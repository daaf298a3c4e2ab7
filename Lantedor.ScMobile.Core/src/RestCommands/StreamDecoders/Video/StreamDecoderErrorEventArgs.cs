/*
 * Event arguments that pair a StreamDecoderErrorType category with the exception behind it, so an
 * error handler receives both in one object.
 */
using System;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class StreamDecoderErrorEventArgs : EventArgs
    {
        public Exception Error { get; private set; }

        public StreamDecoderErrorType ErrorType { get; private set; }

        public StreamDecoderErrorEventArgs(StreamDecoderErrorType errorType, Exception error)
        {
            ErrorType = errorType;
            Error = error;
        }
    }
}
