namespace Lantedor.Mobile.Core.Android.Data
{
    /// <summary>
    /// Interface for Android store
    /// </summary>
    public interface IAndroidStore
    {
        #region Getters

        /// <summary>
        /// Reads an integer from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Integer value</returns>
        int GetInt(string key, int defValue);

        /// <summary>
        /// Reads a boolean from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Boolean value</returns>
        bool GetBoolean(string key, bool defValue);

        /// <summary>
        /// Reads a long from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Long value</returns>
        long GetLong(string key, long defValue);

        /// <summary>
        /// Reads a string from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>String value</returns>
        string GetString(string key, string defValue);

        /// <summary>
        /// Reads a float from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Float value</returns>
        float GetFloat(string key, float defValue);
        #endregion

        #region Setters

        /// <summary>
        /// Saves an integer in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        void SetInt(string key, int value);

        /// <summary>
        /// Saves a boolean in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        void SetBoolean(string key, bool value);

        /// <summary>
        /// Saves a long in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        void SetLong(string key, long value);

        /// <summary>
        /// Saves a string in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        void SetString(string key, string value);

        /// <summary>
        /// Saves a float in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        void SetFloat(string key, float value);

        /// <summary>
        /// Removes the element associated to a given key
        /// </summary>
        /// <param name="key">Key to remove</param>
        void Remove(string key);
        #endregion
    }
}
