/*
 * Builds the POST that cancels a door override: the base command's URL comes from GetSubUrl, which
 * throws on an empty door id, and the response yields the shared empty result.
 */
using System;
using System.Text;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class DoorCancelOverrideCommand:DoorActionCommand
    {
        public DoorCancelOverrideCommand(ConnectionInfo connectionInfo,Guid doorId, string serverId = null)
            : base(connectionInfo, GetSubUrl(doorId), GetPayload(), serverId)
        {
        }

        private static byte[] GetPayload()
        {
            var cancelOverrideCommand = new CancelOverrideCommandXml();

            // The body is a default CancelOverrideCommandXml, serialized, turned to text, then
            // encoded as UTF-8 bytes.
            return Encoding.UTF8.GetBytes(SerializationHelper.ToXml<CancelOverrideCommandXml>(cancelOverrideCommand, default(SerializerType)).ToString());
        }
    }
}
