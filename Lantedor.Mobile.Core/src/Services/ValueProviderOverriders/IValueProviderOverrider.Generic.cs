namespace Lantedor.Mobile.Core.Services.ValueProviderOverriders;

/// <summary>
/// The overridden values of one value provider (TValueProvider), e.g. of IFeatureFlagService.
/// </summary>
public interface IValueProviderOverrider<TValueProvider> : IValueProviderOverrider
{
}
