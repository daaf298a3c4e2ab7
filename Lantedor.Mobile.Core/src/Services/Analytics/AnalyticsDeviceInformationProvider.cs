/*
 * Supplies a fixed set of device properties (model, manufacturer, OS, OS version, form factor,
 * locale) that the analytics aggregator adds to tracked events.
 */
namespace Lantedor.Mobile.Core.Services.Analytics;

internal sealed class AnalyticsDeviceInformationProvider : IAnalyticsEventInformationProvider
{
    /// <summary>
    /// Read once from the device info service in the constructor. This class never raises
    /// InformationChanged, so the values never refresh.
    /// </summary>
    private readonly IEnumerable<KeyValuePair<string, string>> _deviceProperties;
    public event EventHandler? InformationChanged;

    public AnalyticsDeviceInformationProvider(IDeviceInfoService deviceInfoService)
    {
        _deviceProperties = new Dictionary<string, string>()
            {
                { "Phone", deviceInfoService.Model },
                { "Manufacturer", deviceInfoService.Manufacturer },
                { "OS", deviceInfoService.DeviceOS.ToString() },
                { "OSVersion", deviceInfoService.OSVersionString },
                { "FormFactor", deviceInfoService.FormFactor.ToString() },
                { "Locale", deviceInfoService.Locale}
            };
    }

    public IEnumerable<KeyValuePair<string, string>> GetInformationToAddToTrackedEvent()
    {
        return _deviceProperties;
    }
}
