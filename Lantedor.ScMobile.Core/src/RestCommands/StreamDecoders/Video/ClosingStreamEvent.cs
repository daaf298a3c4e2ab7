/*
 * Event with no payload that StreamEventDecoder returns for the "closing" type name without
 * reading any data.
 */
namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class ClosingStreamEvent : StreamEventBase
    {
        public const string TypeName = "closing";

        public override string EventTypeName
        {
            get { return TypeName; }
        }
    }
}
