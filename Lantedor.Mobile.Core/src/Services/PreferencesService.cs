using Lantedor.Client.Extensions;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Wraps MAUI Preferences. string, bool, int, double and DateTime are stored natively. Any other
/// type is stored via ToString and read back through the type's TryParse extension.
/// </summary>
internal sealed class PreferencesService : IPreferencesService
{
    private readonly ILogger _logger;

    public PreferencesService(ILogger<PreferencesService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Method to return the value for a given key.
    /// </summary>
    /// <param name="type">The type of the requested value to retrieve.</param>
    /// <param name="key">The key of the value.</param>
    /// <param name="defaultValue">The default value to return if the key was not found.</param>
    /// <returns>The requested value if found or the default one is provided.</returns>
    public object? Get(Type type, string key, object defaultValue = null)
    {
        object? value = defaultValue;

        if (!Preferences.ContainsKey(key))
        {
            // The key hasn't been serialized, default value is returned
            return defaultValue;
        }

        try
        {
            if (type == typeof(string))
            {
                value = Preferences.Get(key, null);
            }
            else if (type == typeof(bool))
            {
                // If the key was stored under another type the typed read throws, and the helper
                // reparses the stored string instead.
                value = TryToExtractFromStringInCaseOfCastException(key, () => Preferences.Get(key, false), bool.Parse);
            }
            else if (type == typeof(int))
            {
                value = TryToExtractFromStringInCaseOfCastException(key, () => Preferences.Get(key, 0), int.Parse);
            }
            else if (type == typeof(double))
            {
                value = TryToExtractFromStringInCaseOfCastException(key, () => Preferences.Get(key, 0.0), double.Parse);
            }
            else if (type == typeof(DateTime))
            {
                value = TryToExtractFromStringInCaseOfCastException(key, () => Preferences.Get(key, default(DateTime)), DateTime.Parse);
            }
            else
            {
                // This is a complex object
                string persistedString = Preferences.Get(key, string.Empty);
                // When parsing fails the raw string is returned, not an instance of the requested
                // type.
                if (type.TryParse(persistedString, out object? parsedValue))
                {
                    return parsedValue;
                }

                _logger.LogDebug("Type {PersistedType} with string representation {PersistedString} not parsed.", type, persistedString);
                return persistedString;
            }
        }
        catch (Exception exception)
        {
            // On any read error, value still holds defaultValue, so that is what is returned.
            _logger.LogError(exception, "Error occurred while reading local settings of Type {PersistedType}.", type);
        }

        return value;
    }

    /// <inheritdoc cref="Get(Type, string, object)" />
    public T Get<T>(string key, T? defaultValue = default)
    {
        object? value = Get(typeof(T), key, defaultValue);
        return value is null or T ? (T)value! : defaultValue!;
    }

    /// <summary>
    /// Method to persist the value to the local settings.
    /// </summary>
    /// <param name="type">The type of requested value to retrieve.</param>
    /// <param name="key">The key associated with the value.</param>
    /// <param name="value">The value to be stored in the preference store</param>
    /// <returns>True is the request was execute correctly, false otherwise</returns>
    public bool Set(Type type, string key, object value)
    {
        try
        {
            if (type == typeof(string))
            {
                Preferences.Set(key, (string)value);
            }
            else if (type == typeof(bool))
            {
                Preferences.Set(key, (bool)value);
            }
            else if (type == typeof(int))
            {
                Preferences.Set(key, (int)value);
            }
            else if (type == typeof(double))
            {
                Preferences.Set(key, (double)value);
            }
            else if (type == typeof(DateTime))
            {
                Preferences.Set(key, (DateTime)value);
            }
            else
            {
                // This is a complex object
                Preferences.Set(key, value.ToString());
            }
        }
        catch (Exception exception)
        {
            // Write failures are logged and reported as false, never thrown.
            _logger.LogError(exception, "Error occurred while writing local settings of Type {PersistedType}.", type);

            return false;
        }

        return true;
    }

    /// <inheritdoc cref="Set(Type, string, object)" />
    public bool Set<T>(string key, T value)
    {
        return Set(typeof(T), key, value!);
    }

    /// <inheritdoc cref="Preferences.ContainsKey" />
    public bool ContainsKey(string key)
    {
        return Preferences.ContainsKey(key);
    }

    /// <inheritdoc cref="Preferences.Remove" />
    public void Remove(string key)
    {
        Preferences.Remove(key);
    }

    /// <inheritdoc cref="Preferences.Clear" />
    public void Clear()
    {
        Preferences.Clear();
    }

    /// <summary>
    /// A parse failure here propagates to Get's catch, which then returns the default value.
    /// </summary>
    private T TryToExtractFromStringInCaseOfCastException<T>(string key, Func<T> originalCall, Func<string, T> parseOperation)
    {
        try
        {
            return originalCall.Invoke();
        }
        catch
        {
            string persistedString = Preferences.Get(key, string.Empty);
            return parseOperation.Invoke(persistedString);
        }
    }
}
