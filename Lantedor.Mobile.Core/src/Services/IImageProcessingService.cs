namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Service used to process and modify images
    /// </summary>
    public interface IImageProcessingService
    {
        /// <summary>
        /// Try to decode and resize an image, before encoding it back.
        /// Whether the resized image returned value is no null, then we can be sure the resizing was succesful.
        /// If the resized image is returned with an exception, we are sure the resize wasn't applied correctly.
        /// </summary>
        /// <param name="imageData">imge in byte[] format to be resized</param>
        /// <param name="width">Desired width of the image to be compared to the current image</param>
        /// <param name="height">Desired height of the image to be compared to the current image</param>
        /// <param name="resizedImage">Return image after being encoded back with the processed resize applied</param>
        /// <returns>True if the resize process was successful, False otherwise</returns>
        bool TryLimitImageSizeTo(byte[] imageData, int width, int height, out byte[] resizedImage);

        /// <summary>
        /// Try to compress an image, before encoding it back.
        /// Whether the resized image returned value is no null, then we can be sure the resizing was succesful.
        /// If the resized image is returned with an exception, we are sure the resize wasn't applied correctly.
        /// </summary>
        /// <param name="imageData">imge in byte[] format to be compressed</param>
        /// <param name="maxSizeInBytes">Desired width of the image to be compressed</param>
        /// <param name="compressedImage">Return image after being encoded back with the processed compression applied</param>
        /// <returns>True if the compression process was successful, False otherwise</returns>
        bool TryLimitImageWeightTo(byte[] imageData, int maxSizeInBytes, out byte[] compressedImage);

        /// <summary>
        /// Rotate a portion of the image content based on a number of degree
        /// </summary>
        /// <param name="content">The image content</param>
        /// <param name="rotationDegree">Number of degree</param>
        /// <returns>The image</returns>
        byte[] RotateImage(byte[] content, float rotationDegree);

        /// <summary>
        /// Resize the image to have a desired width and adjust the height accordingly
        /// to keep the aspect ratio
        /// </summary>
        /// <param name="content">The image content</param>
        /// <param name="desiredWidth">The desired width</param>
        /// <returns>The image</returns>
        byte[] ProportionalResize(byte[] content, int desiredWidth);

        /// <summary>
        /// Resize the image by a specific factor
        /// </summary>
        /// <param name="content">The image content</param>
        /// <param name="scalingFactor">The scaling factor</param>
        /// <param name="compressionQuality">The quality extrapolate in percentage of the new output image</param>
        /// <returns>The image</returns>
        byte[] Scale(byte[] content, float scalingFactor, int compressionQuality);

        /// <summary>
        /// Resize the image of a specific factor
        /// </summary>
        /// <param name="content">They image content</param>
        /// <param name="left">Left axis starting point</param>
        /// <param name="top">Top axis starting point</param>
        /// <param name="width">The width after performing the crop</param>
        /// <param name="height">The height after performing the crop</param>
        /// <returns></returns>
        byte[] CropImage(byte[] content, int left, int top, int width, int height);

        /// <summary>
        /// Get the size of the image for the provided image content
        /// </summary>
        /// <param name="content">The image content</param>
        /// <returns>The size (width, height)</returns>
        (int width, int height) GetSize(byte[] content);
    }
}
