using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using Microsoft.Maui.Graphics;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Every transform decodes the encoded bytes and re-encodes the result as JPEG, so the output is
/// JPEG whatever the input format was.
/// </summary>
internal sealed class ImageProcessingService : IImageProcessingService
{
    private const float MinRotationDegree = -360;

    private const float MaxRotationDegree = 360;

    /// <summary>
    /// JPEG quality used by ProportionalResize, RotateImage and CropImage. Scale takes its own
    /// quality, defaulting to the same 50.
    /// </summary>
    private const int JpegDesiredQuality = 50;

    private readonly IImageCompressingServiceNative _imageCompressingServiceNative;

    private readonly IBitmapService _bitmapService;

    private readonly ILogger<ImageProcessingService> _logger;

    public ImageProcessingService(
        IImageCompressingServiceNative imageCompressingServiceNative,
        IBitmapService sKBitmapService,
        ILogger<ImageProcessingService> logger)
    {
        _imageCompressingServiceNative = imageCompressingServiceNative;
        _bitmapService = sKBitmapService;
        _logger = logger;
    }

    /// <summary>
    /// Returns false with the input bytes unchanged when both dimensions already fit. Otherwise the
    /// output is ProportionalResize to the largest width that keeps both dimensions within limits.
    /// </summary>
    public bool TryLimitImageSizeTo(byte[] imageData, int width, int height, out byte[] resizedImage)
    {
        Guard.IsNotNull(imageData);

        Guard.IsGreaterThanOrEqualTo(width, 1);

        Guard.IsGreaterThanOrEqualTo(height, 1);

        using (SKImage image = SKImage.FromEncodedData(imageData))
        {
            // Assigned before the check so the out parameter holds the input on the no-op path.
            resizedImage = imageData;
            if (image.Height <= height && image.Width <= width)
            {
                // no need to process, image already fits with requested constraints
                return false;
            }

            // we resize the image to fit both the max width and the max height
            int targetWidth = Math.Max(1, Math.Min(width, (int)((long)image.Width * height / image.Height)));
            resizedImage = ProportionalResize(imageData, targetWidth);
            return true;
        }
    }

    /// <summary>
    /// Tries quality 80, 60, 40, then 20, and stops at the first result within maxSizeInBytes.
    /// Quality 0 is never tried. False means no compression ran because the input already fit. True
    /// means at least one pass ran, and the result can still be above the limit after the 20% pass.
    /// </summary>
    public bool TryLimitImageWeightTo(byte[] imageData, int maxSizeInBytes, out byte[] compressedImage)
    {
        Guard.IsNotNull(imageData);

        int currentQualityPercentage = 80;
        bool actionSuccessful = false;
        compressedImage = imageData;

        while (compressedImage.Length > maxSizeInBytes && currentQualityPercentage > 0)
        {
            _logger.LogDebug("Attempting to compress image (quality percentage: {0}%)", currentQualityPercentage);
            // Each pass compresses the original imageData, not the previous output, so quality
            // losses do not compound between steps.
            if (!_imageCompressingServiceNative.TryCompressImage(imageData, currentQualityPercentage, out compressedImage))
            {
                // A native failure throws instead of returning false.
                throw new Exception($"Failed to compress the image (quality percentage:{currentQualityPercentage}%)");
            }

            actionSuccessful = true;
            _logger.LogDebug("Image was successfully compressed (quality percentage: {0}%)", currentQualityPercentage);
            currentQualityPercentage -= 20;
        }

        return actionSuccessful;
    }

    /// <summary>
    /// Resizes the given byte array, keeping its proportions, to a new width given as a parameter.
    /// </summary>
    /// <param name="content">The content to resize, as a byte array.</param>
    /// <param name="desiredWidth">The desired width to keep when resized in pixels</param>
    /// <returns>A resized byte array</returns>
    public byte[] ProportionalResize(byte[] content, int desiredWidth)
    {
        Guard.IsNotNull(content);
        Guard.IsGreaterThanOrEqualTo(desiredWidth, 1);

        using (SKImage image = SKImage.FromEncodedData(content))
        using (SKBitmap bitmap = SKBitmap.FromImage(image))
        {
            // Example: 4000x3000 resized to width 800 gives a ratio of 0.75 and a height of 600.
            // Fractional heights are floored.
            var desiredHeightRatio = (float)bitmap.Height / bitmap.Width;
            var desiredHeight = desiredWidth * desiredHeightRatio;

            var scaledImageInfo = new SKImageInfo(desiredWidth, (int)Math.Floor(desiredHeight));
            using (SKBitmap resizedBitmap = bitmap.Resize(scaledImageInfo, SKFilterQuality.High)!)
            {
                SKData encodedBitmap = resizedBitmap.Encode(SKEncodedImageFormat.Jpeg, JpegDesiredQuality);
                return encodedBitmap.ToArray();
            }
        }
    }

    /// <summary>
    /// Scales the given byte array, keeping its proportions, by an amount given as a parameter.
    /// </summary>
    /// <param name="content">The content to scale, as a byte array.</param>
    /// <param name="scalingFactor">The amount by which the content with scale.</param>
    /// <returns>A scaled byte array</returns>
    public byte[] Scale(byte[] content, float scalingFactor, int compressionQuality = JpegDesiredQuality)
    {
        Guard.IsNotNull(content);
        Guard.IsGreaterThan(scalingFactor, 0);

        using (SKImage image = SKImage.FromEncodedData(content))
        using (SKBitmap bitmap = SKBitmap.FromImage(image))
        {
            // Both sides are floored. Example: 1000x750 at factor 0.5 gives 500x375. Factors above
            // 1 enlarge the image.
            int height = (int)Math.Floor(bitmap.Height * scalingFactor);
            int width = (int)Math.Floor(bitmap.Width * scalingFactor);
            var scaledImageInfo = new SKImageInfo(width, height);
            using (SKBitmap resizedBitmap = bitmap.Resize(scaledImageInfo, SKFilterQuality.High)!)
            using (SKData encodedBitmap = resizedBitmap.Encode(SKEncodedImageFormat.Jpeg, compressionQuality))
            {
                return encodedBitmap.ToArray();
            }
        }
    }

    /// <summary>
    /// Rotates the given byte array by the angle given as a parameter.
    /// </summary>
    /// <param name="content">The content to rotate, as a byte array.</param>
    /// <param name="rotationDegree">The angle by which the content will rotate in degrees.</param>
    /// <returns>A rotated byte array</returns>
    public byte[] RotateImage(byte[] content, float rotationDegree)
    {
        Guard.IsNotNull(content);
        // Bounds are inclusive, from -360 to 360 degrees.
        Guard.IsInRange(rotationDegree, MinRotationDegree, MaxRotationDegree);

        using (SKImage image = SKImage.FromEncodedData(content))
        using (SKBitmap bitmap = SKBitmap.FromImage(image))
        {
            double rotationDegreeInRad = (Math.PI / 180) * rotationDegree;
            // Absolute sin and cos give the bounding box of the rotated rectangle in any quadrant.
            // Example: 400x300 at 90 degrees gives 300x400. 100x100 at 45 degrees gives about
            // 141x141.
            float sin = (float)Math.Abs(Math.Sin(rotationDegreeInRad));
            float cos = (float)Math.Abs(Math.Cos(rotationDegreeInRad));

            var originalWidth = bitmap.Width;
            var originalHeight = bitmap.Height;

            // The int cast truncates, so the box can be up to one pixel smaller than the exact
            // value.
            int rotatedBitmapWidth = (int)(cos * originalWidth + sin * originalHeight);
            int rotatedBitmapHeight = (int)(cos * originalHeight + sin * originalWidth);

            using (SKBitmap rotatedBitmap = new SKBitmap(rotatedBitmapWidth, rotatedBitmapHeight))
            {
                using (SKCanvas rotatedCanvas = new SKCanvas(rotatedBitmap))
                {
                    // Areas of the new bitmap not covered by the rotated image stay cleared.
                    rotatedCanvas.Clear();

                    // The order matters: move the origin to the new centre, rotate, then shift
                    // back by half the original size. This puts the image's centre on the canvas
                    // centre. Reordering these calls moves the image off-canvas.
                    rotatedCanvas.Translate(rotatedBitmapWidth / 2f, rotatedBitmapHeight / 2f);
                    rotatedCanvas.RotateDegrees(rotationDegree);
                    rotatedCanvas.Translate(-originalWidth / 2f, -originalHeight / 2f);

                    rotatedCanvas.DrawBitmap(bitmap, 0, 0);
                }

                using (SKData encodedBitmap = rotatedBitmap.Encode(SKEncodedImageFormat.Jpeg, JpegDesiredQuality))
                {
                    return encodedBitmap.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Crops the provided array of bytes.
    /// The provided coordinates and size must not be out of bounds of the original image. 
    /// </summary>
    /// <param name="content">The original image ror crop</param>
    /// <param name="left">The X coordinate of the left border of the cropped area</param>
    /// <param name="top">The Y coordinate of the top border of the cropped area</param>
    /// <param name="width">Width of the cropped area</param>
    /// <param name="height">Height of the cropped area</param>
    /// <returns>The cropped image as a byte array.</returns>
    public byte[] CropImage(byte[] content, int left, int top, int width, int height)
    {
        Guard.IsNotNull(content);
        Guard.IsGreaterThanOrEqualTo(width, 1);
        Guard.IsGreaterThanOrEqualTo(height, 1);

        // SKRect takes left, top, right and bottom, so right and bottom are derived from width and
        // height.
        var desiredArea = new SKRect(left, top, left + width, top + height);

        // Create an SKBitmap from the raw bytes
        using (SKBitmap inputBitmap = _bitmapService.Decode(content))
        {
            // Create an SKBitmap to store the pixels of the cropped image
            using (SKBitmap outputBitmap = new SKBitmap(width, height))
            {
                // Use the SKCanvas to draw the cropped part onto the output bitmap
                using (SKCanvas canvas = new SKCanvas(outputBitmap))
                {
                    // Clear the canvas and set the clip region to the desired area
                    canvas.Clear();
                    // The translation maps the crop origin to (0,0) of the output. The clip is
                    // applied after it, so desiredArea stays in source-image coordinates. Parts of
                    // the area outside the source remain cleared.
                    canvas.Translate(-left, -top);
                    canvas.ClipRect(desiredArea, SKClipOperation.Intersect);

                    // Draw the portion of the original bitmap onto the cropped bitmap
                    canvas.DrawBitmap(inputBitmap, 0, 0);
                }

                using (SKData encodedBitmap = outputBitmap.Encode(SKEncodedImageFormat.Jpeg, JpegDesiredQuality))
                {
                    return encodedBitmap.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Decodes the whole image just to read its dimensions.
    /// </summary>
    public (int width, int height) GetSize(byte[] content)
    {
        Guard.IsNotNull(content);
        using (SKBitmap bitmap = _bitmapService.Decode(content))
        {
            return (bitmap.Width, bitmap.Height);
        }
    }
}
