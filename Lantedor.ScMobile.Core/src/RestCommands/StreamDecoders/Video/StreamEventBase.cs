/*
 * Shared base for stream events; its UTC epoch anchors the millisecond timestamps that the decoder
 * reads.
 */
using System;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public abstract class StreamEventBase : IStreamEvent
    {
        internal static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public abstract string EventTypeName { get; }
    }
}
