/*
 * Unlocks one door by sending a UTF-8 UnlockDoorCommandXml payload through DoorActionCommand,
 * optionally routed by serverId. The payload takes no arguments.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class UnlockDoorCommand : DoorActionCommand
    {
        public UnlockDoorCommand(ConnectionInfo connectionInfo, Guid doorId, string serverId = null)
            : base(connectionInfo, GetSubUrl(doorId), GetPayload(), serverId)
        {
        }

        private static byte[] GetPayload()
        {
            var payload = new UnlockDoorCommandXml();
            // Serialized with DataContractSerializer, as in the other door action commands.
            return Encoding.UTF8.GetBytes(payload.ToXml(SerializerType.DataContractSerializer).ToString());
        }
    }
}
