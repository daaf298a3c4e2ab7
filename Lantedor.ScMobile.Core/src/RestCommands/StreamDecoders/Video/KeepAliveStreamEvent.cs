/*
 * Event with no payload returned for the "keepalive" type name; the decoder never reads its data
 * bytes.
 */
namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class KeepAliveStreamEvent : StreamEventBase
    {
        public const string TypeName = "keepalive";

        public override string EventTypeName
        {
            get { return TypeName; }
        }
    }
}
