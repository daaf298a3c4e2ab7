/*
 * Sets maintenance mode for one door by sending a UTF-8 MaintenanceModeCommandXml payload through
 * DoorActionCommand, optionally routed by serverId.
 */
using System;
using System.Text;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class DoorMaintenanceModeCommand : DoorActionCommand
    {
        public DoorMaintenanceModeCommand(ConnectionInfo connectionInfo, Guid doorId, bool isEnabled, string serverId = null) 
            : base(connectionInfo, GetSubUrl(doorId), GetPayload(isEnabled), serverId)
        {
        }

        private static byte[] GetPayload(bool isEnabled)
        {
            var payload = new MaintenanceModeCommandXml(isEnabled);
            return Encoding.UTF8.GetBytes(payload.ToXml(SerializerType.DataContractSerializer).ToString());
        }
    }
}
