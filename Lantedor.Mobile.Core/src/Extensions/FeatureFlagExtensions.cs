using Lantedor.Client;
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Services.FeatureFlags;
using Microsoft.Maui.Controls.Xaml;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Represents a markup extension that provides values based on the enabled or disabled state of a feature flag.
/// </summary>
public sealed class FeatureFlagMarkupExtension : IMarkupExtension
{
    /// <summary>
    /// The feature flag service used to evaluate feature flags.
    /// </summary>
    private readonly IFeatureFlagService _featureFlagService;

    /// <summary>
    /// Gets or sets the feature flag that be resolved.
    /// </summary>
    /// <value>The feature flag to evaluate.</value>
    public FeatureFlag FeatureFlag { get; set; }

    /// <summary>
    /// Gets or sets the value to return when the feature flag is enabled.
    /// </summary>
    /// <value>The value provided if the feature flag evaluates to true.</value>
    public object? FlagEnabledValue { get; set; }

    /// <summary>
    /// Gets or sets the value to return when the feature flag is disabled.
    /// </summary>
    /// <value>The value provided if the feature flag evaluates to false.</value>
    public object? FlagDisabledValue { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureFlagMarkupExtension"/> class.
    /// </summary>
    /// <remarks>Resolves the feature flag service from the dependency injection container during
    /// construction.</remarks>
    public FeatureFlagMarkupExtension()
    {
        // The service is resolved once per instance, when the XAML parser creates the extension,
        // so the container must already be set up by then.
        this._featureFlagService = InstanceResolver.Resolve<IFeatureFlagService>();
    }

    /// <summary>
    /// Provides the value to be used for the markup extension based on whether the specified feature flag is enabled.
    /// </summary>
    /// <param name="serviceProvider">The service provider that supplies context for resolving the value. Cannot be null.</param>
    /// <returns>The value of <see cref="FlagEnabledValue"/> if the feature flag associated with this markup extension is enabled;
    /// otherwise, the value of <see cref="FlagDisabledValue"/>. Returns null if neither value is set.</returns>
    public object? ProvideValue(IServiceProvider serviceProvider)
    {
        // The flag is read once, when the markup is evaluated. Later flag changes do not update
        // values already provided. The serviceProvider argument is not used.
        var isFlagEnabled = this._featureFlagService.IsFlagEnabled(this.FeatureFlag);
        if (isFlagEnabled)
        {
            return this.FlagEnabledValue;
        }
        else
        {
            return this.FlagDisabledValue;
        }
    }
}

/// <summary>
/// Represents a markup extension that provides a boolean value based on the enabled or disabled state of a feature flag, with optional inversion.
/// </summary>
public sealed class FeatureFlagToBooleanMarkupExtension : IMarkupExtension
{
    /// <summary>
    /// The underlying markup extension used to determine the value based on the feature flag.
    /// </summary>
    private readonly FeatureFlagMarkupExtension _featureFlagMarkupExtension;

    /// <summary>
    /// Gets or sets the feature flag that determines the value to be returned by this markup extension.
    /// </summary>
    /// <value>The feature flag whose enabled or disabled state is evaluated to provide the result.</value>
    public FeatureFlag FeatureFlag
    {
        get => this._featureFlagMarkupExtension.FeatureFlag;
        // The property forwards to the inner extension. This works because the constructor creates
        // the inner extension before XAML applies property setters.
        set => this._featureFlagMarkupExtension.FeatureFlag = value;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the feature flag's boolean result should be inverted.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if the flag's result should be logically inverted; otherwise, <see langword="false"/>.
    /// </value>
    public bool IsInverted { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureFlagToBooleanMarkupExtension"/> class.
    /// </summary>
    /// <remarks>This constructor automatically resolves the <see cref="IFeatureFlagService"/> using the application service container.</remarks>
    public FeatureFlagToBooleanMarkupExtension()
    {
        // These fixed true and false values keep the (bool) cast in ProvideValue valid. Changing
        // them to anything that is not a bool would make it throw.
        this._featureFlagMarkupExtension = new FeatureFlagMarkupExtension()
        {
            FlagEnabledValue = true,
            FlagDisabledValue = false,
        };
    }

    /// <summary>
    /// Provides the value to be used for the feature flag markup extension based on its state in the service provider context.
    /// </summary>
    /// <remarks>If <see cref="IsInverted"/> is set, the result is inverted; otherwise, it is returned directly.</remarks>
    /// <param name="serviceProvider">The service provider that supplies context for resolving the feature flag value. Cannot be null.</param>
    /// <returns>True if the feature flag is enabled; otherwise, false.</returns>
    public object? ProvideValue(IServiceProvider serviceProvider)
    {
        var fromValue = (bool)this._featureFlagMarkupExtension.ProvideValue(serviceProvider);

        // IsInverted lets markup bind to the disabled state without a separate converter.
        return this.IsInverted ? !fromValue : fromValue;
    }
}
