using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Cache;

/// <summary>
///     Allows interaction with the Memory Cache in a thread safe way.
/// </summary>
internal sealed class InMemoryCache : ICache, IDisposable
{
    private readonly IMemoryCache _cache;
    /// <summary>
    /// One semaphore per key, created on first write and kept until Dispose, so writes to different
    /// keys never wait on each other.
    /// </summary>
    private readonly ConcurrentDictionary<object, SemaphoreSlim> _locks = new();
    private bool _isDisposed;

    /// <param name="cache">Injectable MemoryCache.</param>
    public InMemoryCache(IMemoryCache cache)
    {
        _cache = cache;
    }

    /// <summary>
    ///     Attempts to retrieve the specified key from the cache.
    /// </summary>
    /// <typeparam name="TKey">The type of key from the cache.</typeparam>
    /// <typeparam name="TObject">The type of object to get from the cache.</typeparam>
    /// <param name="key">The key to retrieve.</param>
    /// <param name="data">The object from the cache.</param>
    /// <returns>True if the key is present in the cache, false otherwise.</returns>
    public bool TryFind<TKey, TObject>(TKey key, out TObject? data)
    {
        // Reads take no lock and can run alongside a write to the same key.
        return _cache.TryGetValue(key!, out data);
    }

    /// <summary>
    ///     Add the specified entry to the cache.
    /// </summary>
    /// <typeparam name="TKey">The type of the key to add to the cache.</typeparam>
    /// <typeparam name="TObject">The type of object to add to the cache.</typeparam>
    /// <param name="key">The key to add in the cache.</param>
    /// <param name="data">The object to add in the cache.</param>
    /// <param name="entryOptions">
    /// Entry options for the given entry added into the cache.
    /// Will use a default, which has a normal priority to remove, and some expiration duration if not supplied.
    /// </param>
    public async Task AddAsync<TKey, TObject>(TKey key, TObject data, InMemoryCacheEntryOptions? entryOptions = null)
    {
        // Set runs under the key's lock, so it cannot interleave with a GetOrCreateAsync creating
        // the same key.
        await RunThreadSafeAsync(key, () => _cache.Set(key!, data, ConvertToInternalCacheEntryOptions(entryOptions)));
    }

    /// <summary>
    ///     Remove the given key from the cache.
    /// </summary>
    /// <typeparam name="TKey">The type of key.</typeparam>
    /// <param name="key">The key to remove from the cache.</param>
    public async Task RemoveAsync<TKey>(TKey key)
    {
        await RunThreadSafeAsync(key, () => _cache.Remove(key!));
    }

    /// <summary>
    ///     Gets an item from the cache and create one if it as not found.
    /// </summary>
    /// <typeparam name="TKey">The type of key.</typeparam>
    /// <typeparam name="TObject">The type of the object being retrieved.</typeparam>
    /// <param name="key">The key to get from the cache.</param>
    /// <param name="createItem">The delegate to execute to create the item in the cache.</param>
    /// <param name="entryOptions">
    /// Entry options for the given entry added into the cache.
    /// Will use a default, which has a normal priority to remove, and some expiration duration if not supplied.
    /// </param>
    /// <returns>The object from the cache.</returns>
    public async Task<TObject?> GetOrCreateAsync<TKey, TObject>(TKey key,
                                                                Func<Task<TObject>> createItem,
                                                                InMemoryCacheEntryOptions? entryOptions = null)
    {
        // First check the cache outside the lock to avoid blocking
        if (TryFind<TKey, TObject?>(key, out var cacheEntry))
        {
            return cacheEntry;
        }

        await RunThreadSafeAsync(key, async () =>
        {
            // Get the key after the lock in case the item was created by another thread
            if (!TryFind(key, out cacheEntry))
            {
                // Create the item and put it in the cache (unless it's null and null values are not allowed)
                cacheEntry = await createItem();
                // A null options object allows nulls; only WithoutNullValues stops a null result
                // from being stored. A null that is not stored is still returned, and the next
                // call runs createItem again.
                if (cacheEntry is not null || entryOptions?.AllowNullValues is not false)
                {
                    _cache.Set(key!, cacheEntry, ConvertToInternalCacheEntryOptions(entryOptions));
                }
            }
        }, true);

        // Holds either the value found under the lock or the one just created, even if it was not
        // stored.
        return cacheEntry;
    }

    /// <summary>
    ///     Add the specified entry to the cache.
    /// </summary>
    /// <typeparam name="TKey">The type of the key to add to the cache.</typeparam>
    /// <typeparam name="TObject">The type of object to add to the cache.</typeparam>
    /// <param name="key">The key to add in the cache.</param>
    /// <param name="data">The object to add in the cache.</param>
    /// <param name="entryOptions">
    /// Entry options for the given entry added into the cache.
    /// Will use a default, which has a normal priority to remove, and some expiration duration if not supplied.
    /// </param>
    public void Add<TKey, TObject>(TKey key, TObject data, InMemoryCacheEntryOptions? entryOptions = null)
    {
        // Blocks the calling thread until the key's lock is taken.
        AddAsync(key, data, entryOptions).GetAwaiter().GetResult();
    }

    /// <summary>
    ///     Remove the given key from the cache.
    /// </summary>
    /// <typeparam name="TKey">The type of key.</typeparam>
    /// <param name="key">The key to remove from the cache.</param>
    public void Remove<TKey>(TKey key)
    {
        RemoveAsync(key).GetAwaiter().GetResult();
    }

    /// <summary>
    ///     Gets an item from the cache and create one if it as not found.
    /// </summary>
    /// <typeparam name="TKey">The type of key.</typeparam>
    /// <typeparam name="TObject">The type of the object being retrieved.</typeparam>
    /// <param name="key">The key to get from the cache.</param>
    /// <param name="createItem">The delegate to execute to create the item in the cache.</param>
    /// <param name="entryOptions">
    /// Entry options for the given entry added into the cache.
    /// Will use a default, which has a normal priority to remove, and some expiration duration if not supplied.
    /// </param>
    /// <returns>The object from the cache.</returns>
    public TObject? GetOrCreate<TKey, TObject>(TKey key, Func<TObject> createItem,
                                               InMemoryCacheEntryOptions? entryOptions = null)
    {
        // createItem runs synchronously while the key's lock is held, so concurrent callers for
        // the same key wait on it.
        return GetOrCreateAsync(key, () => Task.FromResult(createItem()),
                                entryOptions).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _isDisposed = true;

        // A semaphore still held is released once before disposal; its holder then skips its own
        // Release because _isDisposed is already set.
        _locks.ForEach(x =>
                       {
                           var myLock = x.Value;

                           if (myLock.CurrentCount == 0)
                           {
                               myLock.Release();
                           }

                           myLock.Dispose();
                       });

        _locks.Clear();
    }

    private async Task RunThreadSafeAsync<TKey>(TKey key, Action action)
    {
        // Wraps the action in Task.Run so both overloads share the same locking path.
        await RunThreadSafeAsync(key, () => Task.Run(action));
    }

    private async Task RunThreadSafeAsync<TKey>(TKey key, Func<Task> asyncFunc, bool isResultAwaitable = true)
    {
        // Under a race GetOrAdd may build an extra semaphore, but every caller receives the single
        // stored instance.
        var myLock = _locks.GetOrAdd(key!, _ => new SemaphoreSlim(1, 1));

        await myLock.WaitAsync();
        try
        {
            var funcResult = asyncFunc();
            if (isResultAwaitable) await funcResult;
        }
        finally
        {
            // If we are disposed, it means that we have already released the semaphore and thus we cannot release it again.
            if (!_isDisposed) myLock.Release();
        }
    }

    /// <summary>
    /// Size 1 lets entries count against a cache SizeLimit, where MemoryCache rejects entries
    /// without a size. An entry goes after 30 minutes without access, or 3 hours after being added
    /// at the latest. For example, one read every 10 minutes is still evicted at 3 hours.
    /// </summary>
    private static readonly MemoryCacheEntryOptions DefaultEntryOptions = new MemoryCacheEntryOptions()
                                                                          .SetSize(1)
                                                                          .SetSlidingExpiration(
                                                                              TimeSpan.FromMinutes(30))
                                                                          .SetAbsoluteExpiration(
                                                                              TimeSpan.FromHours(3))
                                                                          .SetPriority(CacheItemPriority.Normal);

    private static MemoryCacheEntryOptions ConvertToInternalCacheEntryOptions(
        InMemoryCacheEntryOptions? cacheEntryOptions)
    {
        // All entries added without options share this one static instance.
        return cacheEntryOptions?.InternalMemoryCacheEntryOptions ?? DefaultEntryOptions;
    }
}
