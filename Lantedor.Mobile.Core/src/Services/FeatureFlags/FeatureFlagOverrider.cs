/*
 * Wraps another flag service so that, in Development only, a flag can be replaced by an override
 * stored under its Id. The environment is checked once at construction, so later changes to which
 * environment is active are not seen.
 */
using Lantedor.Client;
using Lantedor.Mobile.Core.Services.Environments;
using Lantedor.Mobile.Core.Services.ValueProviderOverriders;

namespace Lantedor.Mobile.Core.Services.FeatureFlags;

/// <inheritdoc />
internal sealed class FeatureFlagOverrider : IFeatureFlagService
{
	private readonly IValueProviderOverrider _valueProviderOverrider;

	private readonly IFeatureFlagService _featureFlagService;
	private readonly bool _isDevEnvironment;

	/// <summary>
	/// Initializes a new instance of the <see cref="FeatureFlagOverrider"/> class.
	/// </summary>
	public FeatureFlagOverrider(
		IFeatureFlagService featureFlagService,
		IValueProviderOverrider<IFeatureFlagService> valueProviderOverrider,
		IEnvironmentService environmentService)
	{
		_featureFlagService = featureFlagService;
		_valueProviderOverrider = valueProviderOverrider;
		_isDevEnvironment = environmentService.IsActive(CoreEnvironment.Development);
	}


	/// <inheritdoc/>
	public bool IsFlagEnabled(FeatureFlag featureFlag)
	{
		// The wrapped service is always queried first, even when an override then wins.
		var currentValue = _featureFlagService.IsFlagEnabled(featureFlag);

		if (!_isDevEnvironment)
		{
			return currentValue;
		}

		if (_valueProviderOverrider.TryGetOverridenValue(typeof(bool), featureFlag.Id, out var value))
		{
			// The override for a flag Id must be a boxed bool, because unboxing any other value
			// throws.
			return (bool)value;
		}

		return currentValue;
	}
}
