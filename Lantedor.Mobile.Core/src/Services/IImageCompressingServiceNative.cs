namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Follows the Try pattern, so check the returned bool before using compressedImage;
    /// compressionPercentage is a whole percent, so 75 means 75 percent.
    /// </summary>
    public interface IImageCompressingServiceNative
    {
        /// <summary>
        /// Try to compress image after decoding and encoding back it, with compressionPercentage equal to 100%
        /// Whether the compressed image returned value is no null, then we can be sure the compression was succesful.
        /// If the encoded image is returned with an exception, we are sure the compression failed.
        /// </summary>
        /// <param name="imageData">imge in byte[] format to be encoded</param>
        /// <param name="compressionPercentage">Desired percentage to be used for the compression</param>
        /// <param name="compressedImage">Encoded image after being processed with desired compression percentage</param>
        /// <returns>True whether the compression was succesful. False otherwise</returns>
        bool TryCompressImage(byte[] imageData, int compressionPercentage, out byte[] compressedImage);
    }
}
