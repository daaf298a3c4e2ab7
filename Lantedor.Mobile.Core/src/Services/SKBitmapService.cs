using SkiaSharp;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Implementation of <see cref="IBitmapService"/> that uses SkiaSharp to create bitmaps.
/// </summary>
internal class SKBitmapService : IBitmapService
{
    /// <inheritdoc />
    public SKBitmap Decode(byte[] buffer)
    {
        // SkiaSharp returns null when the bytes are not a decodable image.
        return SKBitmap.Decode(buffer);
    }

    /// <inheritdoc />
    public SKBitmap FromImage(SKImage image)
    {
        return SKBitmap.FromImage(image);
    }
}
