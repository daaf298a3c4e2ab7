/*
 * Reports UseNewClient as enabled on iOS without asking the wrapped service and passes every other
 * case through.
 */
using Lantedor.Client;

namespace Lantedor.Mobile.Core.Services.FeatureFlags;

/// <summary>
/// <inheritdoc cref="IFeatureFlagService"/>
/// </summary>
internal sealed class ForceUseNewClientFeatureFlag : IFeatureFlagService
{
	private readonly IFeatureFlagService _featureFlagService;
	private readonly bool _shouldForceUseNewClient;

	public ForceUseNewClientFeatureFlag(IFeatureFlagService featureFlagService, IDeviceInfoService deviceInfoService)
	{
		_featureFlagService = featureFlagService;
		_shouldForceUseNewClient = deviceInfoService.DeviceOS == DeviceOS.iOS;
	}

	/// <inheritdoc/>
	public bool IsFlagEnabled(FeatureFlag featureFlag)
	{
		// && binds tighter than ?:, so true is returned only when both conditions hold.
		return
			featureFlag.Id == Lantedor.Client.FeatureFlags.UseNewClient.Id
			&& _shouldForceUseNewClient
			? true
			: _featureFlagService.IsFlagEnabled(featureFlag);
	}
}
