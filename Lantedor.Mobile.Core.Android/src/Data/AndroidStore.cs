using System;
using Android.Content;

namespace Lantedor.Mobile.Core.Android.Data
{
    /// <summary>
    /// Implements the IAndroidStore interface
    /// </summary>
    public class AndroidStore : IAndroidStore
    {
        /// <summary>
        /// Persistent store name
        /// </summary>
        private const string PersistentStoreName = "LantedorPersistentStore";

        /// <summary>
        /// Backing store
        /// </summary>
        private readonly ISharedPreferences m_store;

        /// <summary>
        /// Class default constructor
        /// </summary>
        /// <param name="context">Android context</param>
        public AndroidStore(Context context)
        {
            // The check runs before GetSharedPreferences, so a null context fails with a clear
            // argument error.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // All keys share one private preferences file named PersistentStoreName; the same name
            // returns the same store across instances.
            m_store = context.GetSharedPreferences(PersistentStoreName, FileCreationMode.Private);
        }

        /// <summary>
        /// Reads a boolean from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Boolean value</returns>
        public bool GetBoolean(string key, bool defValue)
        {
            return m_store.GetBoolean(key, defValue);
        }

        /// <summary>
        /// Reads a float from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Float value</returns>
        public float GetFloat(string key, float defValue)
        {
            return m_store.GetFloat(key, defValue);
        }

        /// <summary>
        /// Reads an integer from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Integer value</returns>
        public int GetInt(string key, int defValue)
        {
            return m_store.GetInt(key, defValue);
        }

        /// <summary>
        /// Reads a long from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>Long value</returns>
        public long GetLong(string key, long defValue)
        {
            return m_store.GetLong(key, defValue);
        }

        /// <summary>
        /// Reads a string from the store
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <param name="defValue">Default value to return</param>
        /// <returns>String value</returns>
        public string GetString(string key, string defValue)
        {
            return m_store.GetString(key, defValue);
        }

        /// <summary>
        /// Removes the element associated to a given key
        /// </summary>
        /// <param name="key">Key to remove</param>
        public void Remove(string key)
        {
            var editor = m_store.Edit();
            editor.Remove(key);
            // Commit writes synchronously and blocks until done, so a read right after always sees
            // the change.
            editor.Commit();
        }

        /// <summary>
        /// Saves a boolean in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        public void SetBoolean(string key, bool value)
        {
            var editor = m_store.Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        /// <summary>
        /// Saves a float in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        public void SetFloat(string key, float value)
        {
            var editor = m_store.Edit();
            editor.PutFloat(key, value);
            editor.Commit();
        }

        /// <summary>
        /// Saves an integer in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        public void SetInt(string key, int value)
        {
            var editor = m_store.Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }

        /// <summary>
        /// Saves a long in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        public void SetLong(string key, long value)
        {
            var editor = m_store.Edit();
            editor.PutLong(key, value);
            editor.Commit();
        }

        /// <summary>
        /// Saves a string in the store
        /// </summary>
        /// <param name="key">Key to store</param>
        /// <param name="value">Value to store</param>
        public void SetString(string key, string value)
        {
            var editor = m_store.Edit();
            editor.PutString(key, value);
            editor.Commit();
        }
    }
}
