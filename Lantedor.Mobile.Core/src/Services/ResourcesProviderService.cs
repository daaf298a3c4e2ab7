/*
 * Looks up a string by key through the static ResourcesProvider, with false as second argument.
 */
namespace Lantedor.Mobile.Core.Services;

internal sealed class ResourcesProviderService : IResourcesProviderService
{
    public string GetString(string resourceKey)
    {
        return Resources.ResourcesProvider.GetString(resourceKey, false);
    }
}
