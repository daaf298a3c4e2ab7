/*
 * Looks up a string resource by its key.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface IResourcesProviderService
    {
        string GetString(string resourceKey);
    }
}
