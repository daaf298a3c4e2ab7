/*
 * Creates SkiaSharp bitmaps from an encoded byte buffer or from an SKImage.
 */
using SkiaSharp;
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Core.Services
{
    public interface IBitmapService
    {
        SKBitmap Decode(byte[] buffer);

        SKBitmap FromImage(SKImage image);
    }
}
