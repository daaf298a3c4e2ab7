using Lantedor.Mobile.Core.Services;

namespace Lantedor.Mobile.Core.Data;

/// <summary>
/// The bytes of an image read once, handed out as new streams.
/// </summary>
public sealed class BufferedImage
{
    public BufferedImage(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        Data = buffer.ToArray();
    }

    public byte[] Data { get; }

    public Stream GetStream() => new MemoryStream(Data, writable: false);
}

/// <summary>
/// An image source over an embedded image kept by BufferedImageProvider.
/// </summary>
public sealed class BufferedImageSource : StreamImageSource
{
    public static ImageSource? FromEmbeddedResource(string resourceId)
    {
        var image = BufferedImageProvider.GetBufferedImage(resourceId);
        return image is null ? null : new BufferedImageSource { Stream = _ => Task.FromResult(image.GetStream()) };
    }
}
