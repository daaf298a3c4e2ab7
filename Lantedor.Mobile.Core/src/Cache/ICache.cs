namespace Lantedor.Mobile.Core.Cache;

/// <summary>
/// Low is the zero value, the priority of an unset field.
/// </summary>
public enum InMemoryCacheItemPriority
{
    Low,
    Normal,
    High,
    NeverRemove,
}

/// <summary>
/// A cache of objects by key, with per-entry options (size, expirations, priority).
/// </summary>
public interface ICache
{
    /// <summary>
    /// Both the key and the value types are chosen per call, so a reader names the type it expects
    /// the stored object to have.
    /// </summary>
    bool TryFind<TKey, TObject>(TKey key, out TObject? data);

    void Add<TKey, TObject>(TKey key, TObject data, InMemoryCacheEntryOptions? entryOptions = null);

    Task AddAsync<TKey, TObject>(TKey key, TObject data, InMemoryCacheEntryOptions? entryOptions = null);

    void Remove<TKey>(TKey key);

    Task RemoveAsync<TKey>(TKey key);

    /// <summary>
    /// The result is nullable even though the factory returns a TObject.
    /// </summary>
    TObject? GetOrCreate<TKey, TObject>(TKey key, Func<TObject> factory, InMemoryCacheEntryOptions? options = null);

    Task<TObject?> GetOrCreateAsync<TKey, TObject>(TKey key, Func<Task<TObject>> createItem, InMemoryCacheEntryOptions? entryOptions = null);
}
