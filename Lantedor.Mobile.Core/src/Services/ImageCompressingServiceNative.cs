/*
 * Re-encodes image bytes as JPEG at a given quality by decoding them into an Android Bitmap and
 * compressing it into a memory stream. Success returns true with the new bytes. Any failure is
 * logged and returns false with a null output.
 */
using Android.Graphics;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Native implementation of <see cref="IImageCompressingService"/>
/// </summary>
internal sealed class ImageCompressingServiceNative : IImageCompressingServiceNative
{
    private readonly ILogger _logger;

    public ImageCompressingServiceNative(ILogger<ImageCompressingServiceNative> logger)
    {
        _logger = logger;
    }

    public bool TryCompressImage(byte[] imageData, int compressionPercentage, out byte[]? compressedImageData)
    {
        // Set before the try, so every false return leaves the output null.
        compressedImageData = null;

        try
        {
            using (Bitmap? bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // An undecodable input gives a null bitmap, which makes this false, so it
                    // falls into the throw just like a failed Compress; both paths end in the
                    // catch and return false.
                    if (bitmap?.Compress(Bitmap.CompressFormat.Jpeg, compressionPercentage, stream) ?? false)
                    {
                        compressedImageData = stream.ToArray();
                        return true;
                    }
                    throw new Exception("Unable to compress bitmap image");
                }
            }
        }
        catch(Exception e)
        {
            _logger.LogError(e, $"An error occured while compressing the image (quality percentage: {compressionPercentage}%)");
        }

        return false;
    }
}
