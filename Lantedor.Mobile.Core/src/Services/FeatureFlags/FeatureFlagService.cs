using Lantedor.Client;
using Lantedor.Mobile.Core.Cache;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services.FeatureFlags;

/// <summary>
/// <inheritdoc cref="IFeatureFlagService"/>
/// </summary>
internal sealed class FeatureFlagService : IFeatureFlagService
{
	private readonly ICache _evaluatedFlagsCache;
	private readonly ILaunchDarklyRequestService _launchDarklyRequestService;
	private readonly ILogger<FeatureFlagService> _logger;

	public FeatureFlagService(ILaunchDarklyRequestService launchDarklyRequestService, ICache cache, ILogger<FeatureFlagService> logger)
	{
		_launchDarklyRequestService = launchDarklyRequestService;
		_evaluatedFlagsCache = cache;
		_logger = logger;
	}

	/// <inheritdoc/>
	public bool IsFlagEnabled(FeatureFlag featureFlag)
	{
		// The cache is only used to spot changes. The returned value always comes from a fresh
		// evaluation.
		var foundPreviousEvaluatedFlag = _evaluatedFlagsCache.TryFind<string, bool>(featureFlag.Id, out var previousBoolEvaluation);
		var newEvaluatedFlag = GetLatestFeatureFlagValue(featureFlag.Id);

		// Logs and re-caches only on the first evaluation or a change, e.g. cached false and now
		// true.
		if (!foundPreviousEvaluatedFlag || previousBoolEvaluation != newEvaluatedFlag)
		{
			//A previous flag evaluation was not found or is no longer accurate
			//Since null values are not allowed in the cache, we need to be sure to remove the key in order to add the updated evaluated flag value
			_evaluatedFlagsCache.Remove<string>(featureFlag.Id);

			_logger.LogInformation($"Feature flag {featureFlag.Id} has been evaluated to {newEvaluatedFlag}");
			_evaluatedFlagsCache.Add(featureFlag.Id, newEvaluatedFlag);
		}
		
		return newEvaluatedFlag;
	}

	private bool GetLatestFeatureFlagValue(string featureFlagId)
	{
		return _launchDarklyRequestService.EvaluateBoolVariation(featureFlagId);
	}
}
