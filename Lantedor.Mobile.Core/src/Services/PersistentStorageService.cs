namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Values are stored under the key prefixed by the partition name. Each partition's list of
    /// full keys is cached in memory and also persisted as JSON under the partition name itself, so
    /// ClearPartition still finds the keys after a restart.
    /// </summary>
    internal sealed class PersistentStorageService : IPersistentStorageService
    {
        private readonly IPreferencesService _preferencesService;
        private readonly ISerializationService _serializationService;
        /// <summary>
        /// Partition name mapped to the full keys written under it. Loaded lazily and accessed only
        /// under _partitionLock.
        /// </summary>
        private readonly IDictionary<string, IList<string>> _partitions = new Dictionary<string, IList<string>>();

        private readonly object _partitionLock = new();
        public PersistentStorageService(IPreferencesService preferencesService, ISerializationService serializationService)
        {
            _preferencesService = preferencesService;
            _serializationService = serializationService;
        }

        /// <summary>
        /// Read an object from the persistent storage
        /// </summary>
        /// <param name="type">The type of data to be stored</param>
        /// <param name="key">The key to identify the value to persist.</param>
        /// <param name="defaultValue">The default value if the key isn't found</param>
        /// <returns>
        /// The value persisted or the <paramref name="defaultValue"/> if the key isn't found.
        /// </returns>
        public object ReadSetting(Type type, string key, object? defaultValue = null, string? partitionName = null)
        {
            string partitionKey = GeneratePartitionKeyFor(key, partitionName);

            // A missing key returns defaultValue before any typed read is attempted.
            if (!InternalContains(partitionKey))
            {
                return defaultValue;
            }

            return _preferencesService.Get(type, partitionKey, defaultValue);
        }

        /// <inheritdoc cref="ReadSetting(Type, string, object?, string?)" />
        public T ReadSetting<T>(string key, T? defaultValue = default, string? partitionName = null)
        {
            return (T)ReadSetting(typeof(T), key, defaultValue, partitionName);
        }

        /// <summary>
        /// Stores the value in the persistent storage.
        /// Overrides the existing value is applicable
        /// </summary>
        /// <param name="type">The type of data to be stored</param>
        /// <param name="key">The key to associate the data with.</param>
        /// <param name="value">The value to be stored</param>
        /// <returns>True if the request could be carried out, false otherwise</returns>
        public bool WriteSetting(Type type, string key, object value, string? partitionName = null)
        {
            string partitionKey = GeneratePartitionKeyFor(key, partitionName);

            // Partition bookkeeping happens only for a non-blank name. A blank name writes the
            // bare key.
            if (!string.IsNullOrWhiteSpace(partitionName))
            {
                lock (_partitionLock)
                {
                    IList<string> keys = ExtractValueKeysForPartition(partitionName);
                    //Check if element exist in persistence and add if needed
                    if (!keys.Contains(partitionKey))
                    {
                        keys.Add(partitionKey);
                        //Persist changes
                        string serializedKeys = _serializationService.SerializeObject(keys, SerializationFormat.Json);
                        _preferencesService.Set(partitionName, serializedKeys);
                    }
                }
            }

            return _preferencesService.Set(type, partitionKey, value);
        }

        /// <inheritdoc cref="WriteSetting(Type, string, object, string?)" />
        public bool WriteSetting<T>(string key, T value, string? partitionName = null)
        {
            return WriteSetting(typeof(T), key, value, partitionName);
        }

        /// <summary>
        /// Determines whether the service contains the key.
        /// </summary>
        /// <param name="key">The key to identifier the stored value</param>
        /// <param name="partitionName">The category name to group the stored persisted values</param>
        /// <returns>True if the key exists, false otherwise</returns>
        public bool ContainsKey(string key, string? partitionName = null)
        {
            return InternalContains(GeneratePartitionKeyFor(key, partitionName));
        }

        /// <summary>
        /// Removes every listed value, then the cache entry, then the persisted list. An unknown
        /// partition loads an empty list and removes nothing.
        /// </summary>
        public void ClearPartition(string partitionName)
        {
            lock (_partitionLock)
            {
                IList<string> partitionKeys = ExtractValueKeysForPartition(partitionName);
                // Delete partition keys
                foreach (string partitionKey in partitionKeys)
                {
                    _preferencesService.Remove(partitionKey);
                }

                // Delete partition
                _partitions.Remove(partitionName);
                _preferencesService.Remove(partitionName);
            }
        }

        /// <summary>
        /// Simple mechanism to add a category before the key.
        /// </summary>
        /// <param name="key">The key to wrap</param>
        /// <param name="partitionName">The name of the grouping pattern,</param>
        /// <returns>The generated  category/key pair.</returns>
        internal static string GeneratePartitionKeyFor(string key, string? partitionName = null)
        {
            // Partition and key are joined with no separator. Example: "Cache" and "Token" give
            // "CacheToken". A null or whitespace partition leaves the key as is.
            return string.IsNullOrWhiteSpace(partitionName) ? key : $"{partitionName}{key}";
        }

        /// <summary>
        /// Determines whether the preference store contains the key.
        /// </summary>
        /// <param name="key">The key to validate</param>
        /// <returns>True if the preference store contains the key, false otherwise.</returns>
        private bool InternalContains(string key)
        {
            return _preferencesService.ContainsKey(key);
        }

        private IList<string> ExtractValueKeysForPartition(string partitionName)
        {
            // Mutates _partitions, so it must be called under _partitionLock, as both callers do.
            if (_partitions.TryGetValue(partitionName, out IList<string>? value))
            {
                return value!;
            }
            else
            {
                //Try to retrieve from persistence
                string serializedKeys = _preferencesService.Get(partitionName, string.Empty);
                // A missing or empty stored list starts the partition with an empty list.
                List<string> keys = !string.IsNullOrEmpty(serializedKeys) ?
                        _serializationService.DeserializeObject<List<string>>(serializedKeys, SerializationFormat.Json)
                        : new List<string>();

                _partitions.Add(partitionName, keys);

                return keys;
            }
        }
    }
}
