/*
 * Wraps BufferedImageSource.FromEmbeddedResource, returning its result cast to ImageSource as an
 * IImageSource.
 */
using Lantedor.Mobile.Core.Data;

namespace Lantedor.Mobile.Core.Services;

internal sealed class ImageSourceProvider : IImageSourceProvider
{
    public IImageSource FromEmbeddedResource(string resourceId)
    {
        return (BufferedImageSource.FromEmbeddedResource(resourceId) as ImageSource)!;
    }
}
