/*
 * Try-pattern config lookup by key; when it returns true, config is guaranteed non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lantedor.Mobile.Core.Services
{
    public interface ICloudConfigService
    {
        bool TryGetConfig<T>(string key, [NotNullWhen(true)] out T? config);
    }
}
