/*
 * Reports the first locale of the current activity's configuration as a string, or an empty string
 * when the activity, resources or configuration is missing.
 */
namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc/>
internal sealed class LocaleProvider : INativeLocaleProvider
{
    private readonly IApplicationContextProvider _applicationContextProvider;

    /// <inheritdoc/>
    public string Locale => _applicationContextProvider.Activity?.Resources?.Configuration?.Locales.Get(0)?.ToString() ?? string.Empty;

    public LocaleProvider(IApplicationContextProvider applicationContextProvider)
    {
        _applicationContextProvider = applicationContextProvider;
    }
}
