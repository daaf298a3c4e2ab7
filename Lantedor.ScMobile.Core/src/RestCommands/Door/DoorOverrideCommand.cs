/*
 * Overrides the lock state of one door through DoorActionCommand, with isLocked giving the state.
 * One form takes an explicit start and end time and the other a number of minutes. Each
 * constructor calls the matching GetPayload overload, so the two forms differ only in the
 * OverrideCommandXml they serialize.
 */
using System;
using System.Text;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class DoorOverrideCommand : DoorActionCommand
    {
        public DoorOverrideCommand(ConnectionInfo connectionInfo, Guid doorId, DateTime startTime, DateTime endTime, bool isLocked, string serverId = null)
            : base(connectionInfo, GetSubUrl(doorId), GetPayload(startTime, endTime, isLocked), serverId)
        {
        }

        public DoorOverrideCommand(ConnectionInfo connectionInfo, Guid doorId, int durationInMinutes, bool isLocked, string serverId = null)
            : base(connectionInfo, GetSubUrl(doorId), GetPayload(durationInMinutes, isLocked), serverId)
        {
        }

        private static byte[] GetPayload(DateTime startTime, DateTime endTime, bool isLocked)
        {
            var payload = new OverrideCommandXml(startTime, endTime, isLocked);
            return Encoding.UTF8.GetBytes(payload.ToXml(SerializerType.DataContractSerializer).ToString());
        }

        private static byte[] GetPayload(int durationInMinutes, bool isLocked)
        {
            // Serialized with DataContractSerializer and sent as UTF-8 bytes, like the time-range
            // form.
            var payload = new OverrideCommandXml(durationInMinutes, isLocked);
            return Encoding.UTF8.GetBytes(payload.ToXml(SerializerType.DataContractSerializer).ToString());
        }
    }
}
