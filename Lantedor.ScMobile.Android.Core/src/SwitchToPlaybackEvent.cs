using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;
using System;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Used to communicate that the multi-tile player fragment should go to playback of given camera and given time (UTC time).
    /// </summary>
    public class SwitchToPlaybackEvent : InternalMessage, IPlayerModeSwitchEvent
    {
        /// <summary>
        /// The camera.
        /// </summary>
        public Lantedor.ScMobile.Core.Entities.Camera PlaybackCamera { get; private set; }
        /// <summary>
        /// The timestamp converted to UTC.
        /// </summary>
        public DateTime UtcPlaybackTimestamp { get; private set; }
        /// <summary>
        /// This is a flag that specifies the display mode of live. Can be null if the message is sent from the client. Specified for internal use 
        /// by the application.
        /// </summary>
        public bool? LiveTileOverview { get; private set; }
        /// <summary>
        /// Constructor to build a switch to playback message.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="camera">The playback camera.</param>
        /// <param name="utcPlaybackTimestamp">The playback timestamp.</param>
        public SwitchToPlaybackEvent(object sender, Lantedor.ScMobile.Core.Entities.Camera camera, DateTime utcPlaybackTimestamp)
            : base(sender)
        {
            // The camera is stored as given, and a null camera is not rejected here.
            PlaybackCamera = camera;
            // The value is stored unchanged and its DateTime Kind is not checked or converted, so
            // callers must already pass UTC.
            UtcPlaybackTimestamp = utcPlaybackTimestamp;
        }

        /// <summary>
        /// Constructor to build a switch to playback message.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="camera">The playback camera.</param>
        /// <param name="utcPlaybackTimestamp">The playback timestamp.</param>
        /// <param name="liveTileOverview">Flag that determines if the overview mode of live is display or the overview mode of playback</param>
        public SwitchToPlaybackEvent(object sender, Lantedor.ScMobile.Core.Entities.Camera camera, DateTime utcPlaybackTimestamp, bool liveTileOverview)
            : this(sender, camera, utcPlaybackTimestamp)
        {
            // Only this overload sets the flag. Messages built with the three-argument constructor
            // keep it null, which readers can tell apart from an explicit false.
            LiveTileOverview = liveTileOverview;
        }
    }
}
