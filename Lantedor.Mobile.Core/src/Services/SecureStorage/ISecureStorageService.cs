using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services.SecureStorage;

/// <summary>
/// Secure storage service to read and store object from and in a secure way.
/// </summary>
public interface ISecureStorageService
{
    /// <summary>
    /// Removal is synchronous here, while reads and writes are asynchronous.
    /// </summary>
    void Remove(string key);
    void RemoveAll();

    /// <summary>
    ///     Returns previously stored value or <c>null</c> if no value for
    ///     given key found.
    /// </summary>
    Task<string> GetAsync(string key);

    /// <summary>
    ///     Stores value given key, or replace if already exists.
    /// </summary>
    Task SetAsync(string key, string value);
}

/// <summary>
/// T is a reference type, so GetAsync can return null; dispose the service when done.
/// </summary>
public interface ISecureStorageService<T> : IDisposable
    where T : class
{
    Task RemoveAsync(string key);
    Task<T> GetAsync(string key);
    Task SetAsync(string key, T value);
}
