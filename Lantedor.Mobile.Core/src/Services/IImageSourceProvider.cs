/*
 * Builds a MAUI IImageSource from an embedded resource id.
 */
using Microsoft.Maui;

namespace Lantedor.Mobile.Core.Services
{
    public interface IImageSourceProvider
    {
        IImageSource FromEmbeddedResource(string resourceId);
    }
}
