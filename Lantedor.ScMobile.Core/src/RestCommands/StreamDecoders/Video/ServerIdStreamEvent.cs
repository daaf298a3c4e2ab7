/*
 * Holds the server identifier text read from a "serverid" payload; a zero-length string in the
 * payload gives an empty string rather than null.
 */
namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class ServerIdStreamEvent : StreamEventBase
    {
        public const string TypeName = "serverid";

        public override string EventTypeName
        {
            get { return TypeName; }
        }

        public string ServerId { get; private set; }

        public ServerIdStreamEvent(string serverId)
        {
            ServerId = serverId;
        }
    }
}
