/*
 * Sends events and page views to Application Insights through a TelemetryClient built from the
 * connection string constant, but only while enabled.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Lantedor.Mobile.Core.Services.Analytics;

internal sealed class ApplicationInsightsService : IAnalyticsService
{
    private const string ApplicationInsightsKey = "InstrumentationKey=<application-insights-instrumentation-key>";

    private readonly TelemetryClient _telemetryClient;
    /// <summary>
    /// False by default, so nothing is sent until SetIsEnabled(true) is called.
    /// </summary>
    private bool _isEnabled;

    public ApplicationInsightsService()
    {
        var configuration = new TelemetryConfiguration
        {
            ConnectionString = ApplicationInsightsKey
        };

        _telemetryClient = new TelemetryClient(configuration);
    }

    public void SetIsEnabled(bool isEnabled) => _isEnabled = isEnabled;

    /// <summary>
    /// The pairs become a dictionary, which throws if two pairs share a key. Null properties are
    /// passed on as null.
    /// </summary>
    public void TrackEvent(string title, IEnumerable<KeyValuePair<string, string>>? properties = null) =>
        PerformAnalyticOperation(() =>
        _telemetryClient.TrackEvent(title, properties?.ToDictionary(keyValuePair => keyValuePair.Key, 
            keyValuePair => keyValuePair.Value)));

    public void TrackPage(string pageName) =>
        PerformAnalyticOperation(() =>
        _telemetryClient.TrackPageView(pageName));

    /// <summary>
    /// The flag is read on each call, so once disabled, later calls are dropped, not queued.
    /// </summary>
    private void PerformAnalyticOperation(Action analyticOperation)
    {
        if (!_isEnabled) return;

        analyticOperation();
    }
}
