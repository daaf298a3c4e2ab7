using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Base for settings classes whose properties read and write through IPersistentStorageService.
/// PropertyChanged is raised only when a write actually stores a changed value.
/// </summary>
public abstract class PersistentSettingsBase : IPersistentSettings, INotifyPropertyChanged
{
    private readonly IPersistentStorageService _persistentStorageService;

    public event PropertyChangedEventHandler PropertyChanged;

    protected PersistentSettingsBase(IPersistentStorageService persistentStorageService)
    {
        _persistentStorageService = persistentStorageService;
    }

    /// <summary>
    /// Read a value from the persistent storage
    /// </summary>
    /// <typeparam name="TSetting">The type of data to be persisted</typeparam>
    /// <param name="key">The key to identify the persisted value</param>
    /// <param name="defaultValue">The default value to return if the key isn't found</param>
    /// <returns>The requested value to persist or the default one if the key is missing from the cache storage</returns>
    protected TSetting ReadSetting<TSetting>(string key, TSetting defaultValue = default)
    {
        return _persistentStorageService.ReadSetting<TSetting>(key, defaultValue);
    }

    /// <summary>
    /// Write a setting into the persistent storage
    /// </summary>
    /// <typeparam name="TSetting">The type of the value to write</typeparam>
    /// <param name="key">The key to identify the value to persist</param>
    /// <param name="newValue">The new value to persist</param>
    /// <param name="propertyName">The name of the calling property</param>
    protected void WriteSetting<TSetting>(string key, TSetting newValue, [CallerMemberName] string propertyName = "")
    {
        try
        {
            //If a property with the "Enforced" suffix is set, enforcement is required and the value entered by the user can not be saved.
            PropertyInfo isEnforcedPropInfo = GetType().GetProperties().ToList().Find(x => x.Name == propertyName + "Enforced");
            bool isEnforcedValue = (bool)(isEnforcedPropInfo?.GetValue(this) ?? false);

            if (!isEnforcedValue)
            {
                if (WriteSetting(key, newValue))
                {
                    TriggerPropertyChanged(propertyName);
                }
            }
            else
            {
                // This throw is caught below and only traced. The caller gets no exception and no
                // PropertyChanged.
                throw new Exception($"Enforced Property {propertyName} cannot be overriden");
            }
        }
        catch (Exception ex)
        {
            // Every failure, including a blocked enforced write, ends here without being rethrown.
            Application.Current.Trace($"There was a problem writing persistent setting {propertyName}", ex, this);
        }
    }

    /// <summary>
    /// Method to get all settings names and values
    /// </summary>
    /// <returns>Dictionary with all settings names and values</returns>
    public Dictionary<string, object> GetAllSettings()
    {
        // Invokes every public property getter. Collections other than strings are flattened to
        // one string, with a CRLF after each item. An empty collection gives an empty string.
        var settings = new Dictionary<string, object>();
        PropertyInfo[] props = GetType().GetProperties();
        foreach (PropertyInfo prop in props)
        {
            object val = prop.GetValue(this, null);
            if (val is IEnumerable list and not IEnumerable<char>)
            {
                StringBuilder sb = new();
                foreach (object o in list)
                {
                    sb.Append($"{o}\r\n");
                }

                settings.Add(prop.Name, string.IsNullOrEmpty(sb.ToString()) ? string.Empty : sb.ToString());
            }
            else
            {
                settings.Add(prop.Name, val);
            }
        }

        return settings;
    }

    /// <summary>
    /// Method to format all settings in a single string
    /// </summary>
    /// <returns>String with all settings formatted as "setting: value"</returns>
    public string GetAllSettingsToString()
    {
        var settings = GetAllSettings();
        StringBuilder sb = new();
        foreach (KeyValuePair<string, object> kvp in settings)
        {
            sb.Append($"{kvp.Key}: {kvp.Value}\r\n");
        }

        return sb.ToString();
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
    }

    private void TriggerPropertyChanged(string propertyName)
    {
        // The subclass hook runs before event subscribers are notified.
        OnPropertyChanged(propertyName);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Write a value into the persistent storage only if its value has changed
    /// </summary>
    /// <typeparam name="TSetting">The type of the value to write</typeparam>
    /// <param name="key">The key to identify the value to persist</param>
    /// <param name="value">The object to persist</param>
    /// <returns>True if the value was successfully persisted, false otherwise</returns>
    private bool WriteSetting<TSetting>(string key, TSetting value)
    {
        // Existence is checked separately because ReadSetting returns default for a missing key.
        // Without it, writing default (false, 0, null) to a new key would be skipped and never
        // stored.
        bool keyExists = _persistentStorageService.ContainsKey(key);
        TSetting preferenceValue = ReadSetting<TSetting>(key);
        if (keyExists && Equals(preferenceValue, value))
        {
            // No need to write setting if it already exists and has the same value
            return false;
        }

        return _persistentStorageService.WriteSetting(key, value);
    }
}
