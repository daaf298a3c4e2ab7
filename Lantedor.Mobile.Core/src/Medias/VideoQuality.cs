using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Each value's Text attribute names a resource key that is translated for display, so a new
    /// value needs its own key.
    /// </summary>
    public enum VideoQuality
    {
        /// <summary>
        /// Low quality for videos, 400K Video Bit Rate and 64K Audio Bit rate.
        /// </summary>
        [Text("STR_QUALITY_LOW", localize: true)]
        Low,

        /// <summary>
        /// Medium quality videos 1.2MB Video Bit Rate and 96 kbps Audio Bit Rate.
        /// </summary>
        [Text("STR_QUALITY_MEDIUM", localize: true)]
        Medium,

        /// <summary>
        /// Video quality high, 2.5 Mbps Video Bit Rate and 128 kbps Audio Bit Rate. High Quality videos.
        /// </summary>
        [Text("STR_QUALITY_HIGH", localize: true)]
        High
    }
}
