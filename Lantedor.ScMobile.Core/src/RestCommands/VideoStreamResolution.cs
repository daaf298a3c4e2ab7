using Lantedor.Mobile.Core;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Resolution of the video stream
    /// </summary>
    public enum VideoStreamResolution
    {
        /// <summary>
        /// Represents no resolution
        /// </summary>
        None = 0,

        /// <summary>
        /// Represents a 240p (320 by 240)
        /// </summary>
        [Pixels(320, 240)]
        W320 = 1,

        /// <summary>
        /// Represents a vertical 480p (640 by 480)
        /// </summary>
        [Pixels(640, 480)]
        W640 = 2,

        /// <summary>
        /// Not working on mobile for now (1280 by 1024)
        /// </summary>
        [Pixels(1280, 1024)]
        W1280 = 3
    }
}
