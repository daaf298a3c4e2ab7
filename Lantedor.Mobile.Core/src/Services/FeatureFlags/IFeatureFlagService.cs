/*
 * Reports whether a given FeatureFlag is currently enabled.
 */
using Lantedor.Client;

namespace Lantedor.Mobile.Core.Services.FeatureFlags
{
    public interface IFeatureFlagService
    {
        bool IsFlagEnabled(FeatureFlag featureFlag);
    }
}
