/*
 * Declares what an event streamer is told about: source state changes, blocked or missing frames
 * at a frame time, buffer progress, skipped sequences, online changes and keep-alives.
 */
using System;

namespace Lantedor.Mobile.Interop.Video
{
    internal interface IEventStreamer
    {
        void HandleVideoSourceStateChanged(VideoSourceState newState, string errorDetails);
        void SendKeepAliveEvent();
        void HandleBlockedFrame(DateTime frameTime);
        void HandleNoVideoFrame(DateTime frameTime);
        void HandleBufferProgressChanged(int progressPercentage);
        void SendVideoSequenceSkippedEvent(bool fromSeek);
        void HandleOnlineChanged(bool isOnline);
    }
}
