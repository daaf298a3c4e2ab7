/*
 * Wraps a preprocessor symbol service so that, only in the development environment, a symbol's
 * answer can be replaced by an overridden value. The environment is checked once at construction.
 * The wrapped service is always asked first.
 */
using Lantedor.Mobile.Core.Services.ValueProviderOverriders;

namespace Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols;

internal sealed class PreProcessorSymbolServiceOverrider : IPreProcessorSymbolService
{
    private readonly IPreProcessorSymbolService _preProcessorSymbolServiceToOverride;
    private readonly IValueProviderOverrider _preProcessorSymbolOverridenValueProvider;
    private readonly bool _isDevEnvironment;

    public PreProcessorSymbolServiceOverrider(
        IPreProcessorSymbolService preProcessorSymbolServiceToOverride,
        IValueProviderOverrider<IPreProcessorSymbolService> preProcessorSymbolOverridenValueProvider,
        IEnvironmentService environmentService)
    {
        _preProcessorSymbolServiceToOverride = preProcessorSymbolServiceToOverride;
        _preProcessorSymbolOverridenValueProvider = preProcessorSymbolOverridenValueProvider;
        // Read once, so a later change of the active environment does not affect this instance.
        _isDevEnvironment = environmentService.IsActive(CoreEnvironment.Development);
    }

    public bool IsDefined(string symbol)
    {
        // Asked even in development, because its answer is the fallback when no override exists.
        bool isDefined = _preProcessorSymbolServiceToOverride.IsDefined(symbol);

        if (!_isDevEnvironment)
        {
            return isDefined;
        }

        // The symbol name is the override key. A found value is cast to bool, so an override
        // holding any other type throws here.
        return _preProcessorSymbolOverridenValueProvider.TryGetOverridenValue(
            typeof(bool), symbol, out object? value) ? (bool)value! : isDefined;
    }
}
