/*
 * Answers whether a named preprocessor symbol is defined by asking the matching detector among the
 * aggregated detector services. Duplicate symbols are checked at construction and again each time
 * more detectors are added. If two detectors share a symbol, an exception is thrown instead of one
 * detector being chosen silently.
 */
using Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols.Detectors;

namespace Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols;

internal sealed class PreProcessorSymbolService
    : AggregatedService<IPreProcessorSymbolDetector>,
        IPreProcessorSymbolService
{
    public PreProcessorSymbolService(
        Core.Events.AggregatedServiceAddedEvent aggregatedServiceAddedEvent,
        IServiceLocator serviceLocator)
        : base(aggregatedServiceAddedEvent, serviceLocator)
    {
        DetectDuplicateRegistration();
    }

    public bool IsDefined(string symbol)
    {
        // Matching is exact and case-sensitive. A symbol with no detector yields false instead of
        // throwing.
        return AggregatedServiceItems.FirstOrDefault(detector => detector.Symbol == symbol)?.IsDefined ?? false;
    }

    protected override void OnServicesAdded(IEnumerable<IPreProcessorSymbolDetector> services)
    {
        base.OnServicesAdded(services);

        DetectDuplicateRegistration();
    }

    private void DetectDuplicateRegistration()
    {
        // Grouping is by the exact symbol string, so "DEBUG" and "debug" count as different
        // symbols.
        var duplicatedDetectorRegistrationGroups = AggregatedServiceItems
            .GroupBy(caseSensitiveDetector => caseSensitiveDetector.Symbol)
            .Where(group => group.Count() > 1);

        if (duplicatedDetectorRegistrationGroups.Any())
        {
            // Example: two DEBUG detectors give the message "Duplicate
            // IPreProcessorSymbolDetectors were registered: [DEBUG:2]".
            throw new InvalidOperationException(
                $"Duplicate {nameof(IPreProcessorSymbolDetector)}s were registered: [{string.Join(
                    ", ", duplicatedDetectorRegistrationGroups.Select(group => $"{group.Key}:{group.Count()}"))}]");
        }
    }
}
