/*
 * Supplies a single session_id property for tracked events.
 */
namespace Lantedor.Mobile.Core.Services.Analytics;

internal sealed class AnalyticsSessionInformationProvider : IAnalyticsEventInformationProvider
{
    public event EventHandler? InformationChanged;
    /// <summary>
    /// Static, so every instance in the process reports the same id, created once per process run.
    /// </summary>
    private static readonly Guid SessionId = Guid.NewGuid();

    private readonly IEnumerable<KeyValuePair<string, string>> _sessionProperties;
    public AnalyticsSessionInformationProvider()
    {
        _sessionProperties = new Dictionary<string, string>()
            {
                { "session_id", SessionId.ToString()}
            };
    }

    public IEnumerable<KeyValuePair<string, string>> GetInformationToAddToTrackedEvent()
    {
        return _sessionProperties;
    }
}
