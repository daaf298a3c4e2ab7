using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services.SecureStorage
{
    /// <summary>
    /// Represents a service that provides a way to securely store and retrieve data on the device and allow for data migration.
    /// </summary>
    public interface ILegacySecureStorage
    {
        /// <summary>
        /// Returns a previously stored value asynchronously. Return <c>null</c> if no value for
        /// the given key exists.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <returns>A value corresponding to the key.</returns>
        Task<string> GetAsync(string key);

        /// <summary>
        /// Write a key/value pair to secure storage or replaces it if it already exists.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void Set(string key, string value);

        /// <summary>
        /// Remove a key/value pair from secure storage.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns>
        ///   <see langword="true"/> if the specified key/value pair has been removed from secure storage;
        ///   otherwise, <see langword="false"/>.
        /// </returns>
        bool Remove(string key);

        /// <summary>
        /// Clears all key/value pairs from secure storage.
        /// </summary>
        void RemoveAll();
    }

    /// <summary>
    /// Synchronous, internal counterpart of ILegacySecureStorage. LegacyAlias is write-only and
    /// names the global key alias used to store every encrypted value, so set it before any Get or
    /// Set; changing it between calls changes which key stored values are tied to. Values pass
    /// through in raw form, so any conversion is left to the caller. On Android, RemoveAll clears
    /// every item in the store, including ones this type did not write.
    /// </summary>
    internal interface IPlatformLegacySecureStorage
    {
        /// <summary>
        /// Sets the global key alias used to store encrypted values.
        /// </summary>
        public string LegacyAlias { set; }

        /// <summary>
        /// Gets an encrypted value from the secure store in its raw form.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <returns>The string value that was had an associated key in secure storage.</returns>
        string Get(string key);

        /// <summary>
        /// Sets an encrypted value in the secure store in its raw form.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The string value to write.</param>
        void Set(string key, string value);

        /// <summary>
        /// Removes an encrypted key/value pair from secure storage.
        /// </summary>
        /// <param name="key">The key of the value to remove.</param>
        /// <returns>
        ///   <c>true</c> if the value existed and has been removed; otherwise, <c>false</c>.
        /// </returns>
        bool Remove(string key);

        /// <summary>
        /// Removes all known key/value pairs from the <see cref="ISecureStorage"/>.
        /// </summary>
        /// <remarks>The behavior of this method on Android is to remove all items (including ones not encrypted/written by Xamarin).
        /// On Windows the keys in secure storage must be tracked and queried by key name since the functionality to get all keys without knowing them by name is not available.</remarks>
        void RemoveAll();
    }
}
