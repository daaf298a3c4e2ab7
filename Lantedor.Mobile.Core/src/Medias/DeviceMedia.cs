namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Represent a photo or video captured on the device.
    /// </summary>
    /// <remarks>
    /// Similar to <see cref="FileResult"/>, but contains the media content data instead of the file path.
    /// </remarks>
    public sealed record DeviceMedia
    {
        /// <summary>
        /// Media content data.
        /// </summary>
        public byte[] Data { get; init; } = { };

        /// <summary>
        /// Media content file extension.
        /// </summary>
        public string Extension { get; init; } = string.Empty;
    }
}
