namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Options for capturing a photo operation
    /// </summary>
    public class DevicePhotoMediaCaptureOptions : DevicePhotoMediaFileOptions
    {
        /// <summary>
        /// Specify the device to use
        /// </summary>
        public CameraDevice Device { get; set; }

        /// <summary>
        /// Save image to album
        /// </summary>
        public bool SaveToAlbum { get; set; }
    }
}
