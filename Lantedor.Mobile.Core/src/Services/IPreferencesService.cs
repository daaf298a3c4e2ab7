using System;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Preference service.
    /// </summary>
    public interface IPreferencesService
    {
        /// <summary>
        /// Returns if the database contains a value for the specified key.
        /// </summary>
        /// <param name="key">Key portion of the key/value pair.</param>
        /// <returns>true if value exists; false if not.</returns>
        bool ContainsKey(string key);

        /// <summary>
        /// Non-generic counterpart of Get&lt;T&gt;, for callers that know the type only at runtime.
        /// </summary>
        object Get(Type type, string key, object defaultValue);

        /// <summary>
        /// Returns the value associated with the specified key.
        /// </summary>
        /// <typeparam name="T">Type of preference instance.</typeparam>
        /// <param name="key">Key portion of the key/value pair.</param>
        /// <param name="defaultValue">The value associated with the key parameter.</param>
        /// <returns>The value associated with the key parameter.</returns>
        T Get<T>(string key, T defaultValue);

        /// <summary>
        /// Remove the key/value pair from the database
        /// </summary>
        /// <param name="key">Preference key.</param>
        void Remove(string key);

        /// <summary>
        /// Clear all key/value pairs from the database
        /// </summary>
        void Clear();

        /// <summary>
        /// Save value for the key
        /// </summary>
        /// <param name="type">Type of object</param>
        /// <param name="key">Key to save the value for</param>
        /// <param name="value">Value to save</param>
        /// <returns>Value saved to settings</returns>
        bool Set(Type type, string key, object value);

        /// <summary>
        /// Save value for the key
        /// </summary>
        /// <typeparam name="T">Type of object</typeparam>
        /// <param name="key">Key to save the value for</param>
        /// <param name="value">Value to save</param>
        /// <returns>True if the set was succesful</returns>
        bool Set<T>(string key, T value);
    }
}
