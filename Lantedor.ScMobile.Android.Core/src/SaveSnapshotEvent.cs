namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.ScMobile.Core;
    using Lantedor.ScMobile.Core.Entities;

    /// <summary>
    /// Asks for the last frame of a camera to be saved as a snapshot.
    /// </summary>
    public class SaveSnapshotEvent : InternalMessage
    {
        public SaveSnapshotEvent(object sender, Camera camera, VideoFrameData frame)
            : base(sender)
        {
            Camera = camera;
            Frame = frame;
        }

        public Camera Camera { get; private set; }

        public VideoFrameData Frame { get; private set; }
    }
}
