namespace Lantedor.Mobile.Core.Data
{
    /// <summary>
    /// Interface to implement in major platform to save into the preference of the device
    /// </summary>
    public interface ICustomHandler
    {
        /// <summary>
        /// Each key maps to one stored value, and Load and Remove are typed by the caller.
        /// </summary>
        void Save<T>(string key, T data);
        T Load<T>(string key);
        T Remove<T>(string key);
    }
}
