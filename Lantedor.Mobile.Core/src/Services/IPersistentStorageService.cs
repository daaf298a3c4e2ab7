using System;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Every member takes an optional partition name, so a key has meaning only together with its
    /// partition; read a setting back with the same type, key and partition used to write it.
    /// </summary>
    public interface IPersistentStorageService
    {
        /// <summary>
        /// Clears only the named partition; settings kept under other partition names stay in
        /// place.
        /// </summary>
        void ClearPartition(string partitionName);

        /// <summary>
        /// Read the setting and attempts to deserialize it
        /// </summary>
        /// <param name="type">Type to be serialized</param>
        /// <param name="key">Unique key</param>
        /// <param name="defaultValue">In case of any error, this value will be the fallback</param>
        /// <param name="partitionName">Isolated partition</param>
        /// <returns>The object instance</returns>
        object ReadSetting(Type type, string key, object defaultValue = null, string partitionName = null);

        /// <summary>
        /// Read the setting and attempts to deserialize it
        /// </summary>
        /// <typeparam name="T">Type deserialize</typeparam>
        /// <param name="key">Unique key</param>
        /// <param name="defaultValue">In case of any error, this value will be the fallback</param>
        /// <param name="partitionName">Isolated partition</param>
        /// <returns>The object instance</returns>
        T ReadSetting<T>(string key, T defaultValue = default, string partitionName = null);

        /// <summary>
        /// Write the setting
        /// </summary>
        /// <param name="type">Type serialize</param>
        /// <param name="key">Unique key</param>
        /// <param name="value">Instance to serialize</param>
        /// <param name="partitionName">Isolated partition</param>
        /// <returns>True if success</returns>
        bool WriteSetting(Type type, string key, object value, string partitionName = null);

        /// <summary>
        /// Write the setting
        /// </summary>
        /// <typeparam name="T">Type serialize</typeparam>
        /// <param name="key">Unique key</param>
        /// <param name="value">Instance to serialize</param>
        /// <param name="partitionName">Isolated partition</param>
        /// <returns>True if success</returns>
        bool WriteSetting<T>(string key, T value, string partitionName = null);

        /// <summary>
        /// Check if a key exists
        /// </summary>
        /// <param name="key">Unique key</param>
        /// <param name="partitionName">Isolated partition</param>
        /// <returns>True if found</returns>
        bool ContainsKey(string key, string partitionName = null);
    }
}
