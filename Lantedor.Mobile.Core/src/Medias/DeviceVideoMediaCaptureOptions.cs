namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Derives from the photo capture options, so it also carries Device, SaveToAlbum, PhotoSize
    /// and CompressionQuality.
    /// </summary>
    public sealed class DeviceVideoMediaCaptureOptions : DevicePhotoMediaCaptureOptions
    {
        /// <summary>
        /// Gets or sets the quality of the captured video if the device supports controlling the quality.
        /// </summary>
        public VideoQuality Quality { get; set; }

        /// <summary>
        /// Gets or sets the desired size (in bytes) of the video if the device support controlling the size.
        /// Defaults to 0, invalid. This will bypass controlling the size.
        /// </summary>
        public long DesiredSize { get; set; }
    }
}
