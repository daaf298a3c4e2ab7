/*
 * Holds the Guid that StreamEventDecoder parses from the text of an "instanceid" payload; text
 * that is not a valid Guid makes the Guid constructor throw.
 */
using System;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class InstanceIdStreamEvent : StreamEventBase
    {
        public const string TypeName = "instanceid";

        public override string EventTypeName
        {
            get { return TypeName; }
        }

        public Guid InstanceId { get; private set; }

        public InstanceIdStreamEvent(Guid instanceId)
        {
            InstanceId = instanceId;
        }
    }
}
