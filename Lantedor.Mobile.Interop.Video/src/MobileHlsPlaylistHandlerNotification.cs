/*
 * Bundles one HTTP playlist request's context with camera and instance ids, session info and
 * server id, all set once by the constructor; IsMasterRequest is the only member still writable
 * afterwards.
 */
using System;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.Video.HttpStreaming;

namespace Lantedor.Mobile.Interop.Video
{
    class MobileHlsPlaylistHandlerNotification
    {
        public MobileHlsPlaylistHandlerNotification(HttpContext context, Guid cameraGuid, SessionInfo sessionInfo, Guid instanceId, string serverId)
        {
            Context = context;
            CameraGuid = cameraGuid;
            SessionInfo = sessionInfo;
            InstanceId = instanceId;
            ServerId = serverId;
        }

        public Guid CameraGuid
        {
            get;
            private set;
        }

        public HttpContext Context
        {
            get;
            private set;
        }

        public SessionInfo SessionInfo
        {
            get;
            private set;
        }

        public Guid InstanceId
        {
            get;
            private set;
        }

        public string ServerId
        {
            get;
            private set;
        }

        /// <summary>
        /// False unless set after construction; the constructor takes no value for it.
        /// </summary>
        public bool IsMasterRequest { get; set; }
    }
}
