/*
 * Event arguments that carry one decoded stream event, set once at construction and read-only
 * afterwards.
 */
using System;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class StreamEventEventArgs : EventArgs
    {
        public IStreamEvent StreamEvent
        {
            get;
            private set;
        }

        public StreamEventEventArgs(IStreamEvent streamEvent)
        {
            StreamEvent = streamEvent;
        }
    }
}
