/*
 * Wraps another IAnalyticsService and adds the properties of every registered information provider
 * to each tracked event; enabling and page tracking pass straight through. The constructor
 * subscribes to InformationChanged on the current providers and to AggregatedServiceAdded for
 * later ones. Each such notification rebuilds the merged property set under a lock, and TrackEvent
 * takes a snapshot of it and lets the caller's properties override matching keys.
 */
namespace Lantedor.Mobile.Core.Services.Analytics;

internal sealed class AnalyticsAdditionalEventInfoAggregator : IAnalyticsService, IDisposable
{
    private readonly IAnalyticsService _analyticsService;
    private readonly IServiceAggregator<IAnalyticsEventInformationProvider> _analyticsEventPropertyProviders;
    /// <summary>
    /// Starts empty and is replaced as a whole on each rebuild, never changed in place.
    /// </summary>
    private IEnumerable<KeyValuePair<string, string>> _additionalEventProperties = new Dictionary<string, string>();
    private readonly object _eventPropertiesLock = new ();

    public AnalyticsAdditionalEventInfoAggregator(IAnalyticsService analyticsService, 
        IServiceAggregator<IAnalyticsEventInformationProvider> analyticsEventPropertyProviders)
    {
        _analyticsService = analyticsService;
        _analyticsEventPropertyProviders = analyticsEventPropertyProviders;

        _analyticsEventPropertyProviders.RunOnServices((analyticsEventPropertyProvider) =>
        {
            analyticsEventPropertyProvider.InformationChanged += OnProviderInformationChanged;
        });

        _analyticsEventPropertyProviders.AggregatedServiceAdded += OnEventInformationProviderAdded;
        // Builds the set at once, so events tracked before any provider reports a change still
        // carry the providers' pairs.
        OnProviderInformationChanged(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _analyticsEventPropertyProviders.RunOnServices((analyticsEventPropertyProvider) =>
        {
            analyticsEventPropertyProvider.InformationChanged -= OnProviderInformationChanged;
        });

        _analyticsEventPropertyProviders.AggregatedServiceAdded -= OnEventInformationProviderAdded;
        _analyticsEventPropertyProviders.Dispose();
    }

    public void SetIsEnabled(bool isEnabled)
    {
        _analyticsService.SetIsEnabled(isEnabled);
    }

    public void TrackEvent(string title, IEnumerable<KeyValuePair<string, string>>? properties = null)
    {
        // Example: providers give session_id=x and OS=Android and the caller passes OS=Test. The
        // list holds both provider pairs, OS=Android is filtered out below, and the event is sent
        // with session_id=x and OS=Test.
        IEnumerable<KeyValuePair<string, string>> eventProperties = _additionalEventProperties.ToList();

        if (properties != null)
        {
            // A caller's value replaces a provider's value for the same key, so each key is sent
            // once.
            eventProperties = eventProperties.Where(pair => !properties.Any(p => p.Key == pair.Key)).Union(properties);
        }

        _analyticsService.TrackEvent(title, eventProperties);
    }

    public void TrackPage(string pageName)
    {
        _analyticsService.TrackPage(pageName);
    }

    private void OnProviderInformationChanged(object? sender, EventArgs e)
    {
        lock (_eventPropertiesLock)
        {
            _additionalEventProperties = new Dictionary<string, string>();

            // Union drops only pairs equal in both key and value, so two providers giving
            // different values for one key each add a pair.
            _analyticsEventPropertyProviders.RunOnServices((analyticsEventPropertyProvider) =>
            {
                _additionalEventProperties = _additionalEventProperties.
                Union(analyticsEventPropertyProvider.GetInformationToAddToTrackedEvent());
            });
        }
    }

    /// <summary>
    /// Subscribes each added provider first, then rebuilds so its pairs are included right away.
    /// </summary>
    private void OnEventInformationProviderAdded(object? sender, 
        IEnumerable<IAnalyticsEventInformationProvider> addedEventInformationProviders)
    {
        foreach (var addedAnalyticsEventInformationProvider in addedEventInformationProviders)
        {
            addedAnalyticsEventInformationProvider.InformationChanged += OnProviderInformationChanged;
        }

        OnProviderInformationChanged(this, EventArgs.Empty);
    }
}
