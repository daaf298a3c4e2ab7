using Microsoft.Extensions.Caching.Memory;

namespace Lantedor.Mobile.Core.Cache;

/// <summary>
/// Extension of the Cache Entry Options for Memory Cache.
/// </summary>
public class InMemoryCacheEntryOptions
{
    /// <summary>
    /// Will not add any entry which has a null value. Default is true.
    /// </summary>
    public InMemoryCacheEntryOptions WithoutNullValues()
    {
        // Only GetOrCreate checks this flag; Add stores a null value regardless.
        AllowNullValues = false;
        return this;
    }

    /// <summary>
    /// Sets the size of the cache entry, counted against the cache size limit.
    /// Units are arbitrary.
    /// <para>Default is: 1</para>
    /// </summary>
    /// <param name="size">The size amount.</param>
    public InMemoryCacheEntryOptions SetSize(int size)
    {
        // Each setter changes the wrapped options and returns this, so calls can be chained.
        // Entries added with the same instance share whatever was set last.
        InternalMemoryCacheEntryOptions.SetSize(size);
        return this;
    }

    /// <summary>
    /// Sets how long an entry can be inactive (e.g. not accessed) before it will be removed. This will not
    /// extend the entry lifetime beyond the absolute expiration.
    /// </summary>
    public InMemoryCacheEntryOptions SetSlidingExpiration(TimeSpan offset)
    {
        InternalMemoryCacheEntryOptions.SetSlidingExpiration(offset);
        return this;
    }

    /// <summary>
    /// Post-eviction callback of an entry.
    /// </summary>
    /// <param name="callback">The Post-eviction callback of an entry.</param>
    public InMemoryCacheEntryOptions AddPostEvictionCallback(PostEvictionDelegate callback)
    {
        // Each call adds one more callback; earlier ones are kept.
        InternalMemoryCacheEntryOptions.RegisterPostEvictionCallback(callback);
        return this;
    }

    /// <summary>
    /// Sets an absolute expiration time for the cache entry, relative to now.
    /// </summary>
    public InMemoryCacheEntryOptions SetAbsoluteExpiration(TimeSpan relativeToNow)
    {
        InternalMemoryCacheEntryOptions.SetAbsoluteExpiration(relativeToNow);
        return this;
    }

    /// <summary>
    /// Sets the priority for keeping the cache entry in the cache during an eviction run.
    /// <para> Low: The probability of cache item removal during memory trimming is higher </para>
    /// <para> High: The probability of cache item removal during memory trimming is lower </para>
    /// <para> NeverRemove: A cache item will not be removed from the cache by ASP.NET runtime.
    /// Total number of cached items may also impact the item eviction behavior. </para>
    /// </summary>
    /// <param name="priority">The <see cref="InMemoryCacheItemPriority"/> to set.</param>
    public InMemoryCacheEntryOptions SetPriority(InMemoryCacheItemPriority priority)
    {
        // Normal and any value not listed below map to CacheItemPriority.Normal.
        var internalPriority = CacheItemPriority.Normal;
        switch (priority)
        {
            case InMemoryCacheItemPriority.Low:
                internalPriority = CacheItemPriority.Low;
                break;
            case InMemoryCacheItemPriority.High:
                internalPriority = CacheItemPriority.High;
                break;
            case InMemoryCacheItemPriority.NeverRemove:
                internalPriority = CacheItemPriority.NeverRemove;
                break;
        }

        InternalMemoryCacheEntryOptions.SetPriority(internalPriority);
        return this;
    }

    /// <summary>
    /// Starts at size 1 so entries still count against a size limit if SetSize is never called.
    /// Unlike the cache default, no expiration is set here, so an entry stays until it is evicted
    /// or removed.
    /// </summary>
    internal MemoryCacheEntryOptions InternalMemoryCacheEntryOptions = new MemoryCacheEntryOptions().SetSize(1);

    /// <summary>
    /// Will allow to insert entry with null values.
    /// </summary>
    public bool AllowNullValues { get; private set; } = true;
}
