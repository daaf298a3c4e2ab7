namespace Lantedor.Mobile.Interop.Video
{
    using System;
    using Common.Messages;

    /// <summary>
    /// Handles the logic to stream mjpeg frames over HTTP with the Lantedor Event Stream.
    /// This streamer only handles the mobile streaming scenario.
    /// </summary>
    internal class MobileMjpegVideoStreamerV2 : GenericMjpegEventVideoStreamer
    {
        /// <summary>
        /// Version 2 of the mobile MJPEG streamer.
        /// </summary>
        public override int Version
        {
            get { return 2; }
        }

        /// <summary>
        /// Binary event-stream serialization; the final false is passed as the base flag for a
        /// non-web session.
        /// </summary>
        public MobileMjpegVideoStreamerV2(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId, Common.Ccr.MessageQueue queue)
            : base(instanceId, cameraGuid, sessionInfo, serverId, queue, VideoStreamerType.MobileMjpeg, SerializationType.Binary, false)
        {
        }
    }
}
