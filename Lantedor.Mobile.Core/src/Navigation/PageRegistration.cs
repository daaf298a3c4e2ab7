/*
 * Keeps a name-to-page-type table for navigation lookups. The table is taken from the cache under
 * a fixed key with a never-remove priority, so every instance built over the same cache shares one
 * dictionary.
 */
using System.Collections.Concurrent;
using Lantedor.Mobile.Core.Cache;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Navigation;

internal sealed class PageRegistration : IPageInformation, IPageRegistration
{
    internal const string CacheKey = "shellPageRegistration";
    private readonly ConcurrentDictionary<string, System.Type> _concurrentDictionary;
    private readonly ILogger _logger;

    public PageRegistration(ILogger<PageRegistration> logger, ICache cache)
    {
        _logger = logger;
        _concurrentDictionary = cache.GetOrCreate(CacheKey, () => new ConcurrentDictionary<string, System.Type>(), new InMemoryCacheEntryOptions().SetPriority(InMemoryCacheItemPriority.NeverRemove));
    }

    public void RegisterPage(string pageName, System.Type pageType)
    {
        // The first registration wins. A duplicate name keeps the earlier type and only logs a
        // warning.
        if (!_concurrentDictionary.TryAdd(pageName, pageType))
        {
            _logger.LogWarning("Page {pageName} is already registered, for type {type}", pageName, _concurrentDictionary[pageName]);
        }
    }

    public System.Type GetPageType(string pageName)
    {
        if (_concurrentDictionary.TryGetValue(pageName, out var type))
        {
            return type;
        }

        // An unregistered name yields null rather than throwing.
        return null;
    }
}
