/*
 * Opens the event stream for one door, decoded by DoorStreamDecoder. It uses the shared default
 * command timeout plus a 60-second read/write timeout. The sub-URL goes through ApiRoot, giving
 * "gscmapi/Doors/{id}/Eventstream".
 */
using System;
using System.Runtime.CompilerServices;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Door;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class DoorEventStreamCommand : ScMobileAuthenticatedGetStreamCommand<DoorStreamDecoder>
    {
        private static readonly TimeSpan ReadWriteTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// connectionInfo.ServerInformation is dereferenced in the constructor arguments, so
        /// connectionInfo must be non-null.
        /// </summary>
        public DoorEventStreamCommand(ConnectionInfo connectionInfo, Guid doorId) : base(connectionInfo, ScMobileApiHelper.DefaultCommandTimeoutInSecs, ReadWriteTimeout, connectionInfo.ServerInformation.ServerUrl, ScMobileApiHelper.ApiRoot(GetSubUrl(doorId)))
        {
        }

        private static string GetSubUrl(Guid doorId)
        {
            return $"Doors/{doorId}/Eventstream";
        }
    }
}
