using Microsoft.Maui.Media;

namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Options for the file in a photo operation
    /// </summary>
#pragma warning disable CS0618
    public class DevicePhotoMediaFileOptions
    {
        /// <summary>
        /// Final compression quality
        /// </summary>
        public int CompressionQuality { get; set; }

        /// <summary>
        /// Final photo size
        /// </summary>
        public PhotoSize PhotoSize { get; set; }

        /// <summary>
        /// Save the EXIFT metadata to the final image
        /// </summary>
        public bool SaveMetaData { get; set; }
    }
#pragma warning restore CS0618
}
