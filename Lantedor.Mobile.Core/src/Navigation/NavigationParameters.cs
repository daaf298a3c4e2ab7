namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// A custom container holding navigation parameters.
/// </summary>
public class NavigationParameters
{
    /// <summary>
    /// Gets/sets the destination page
    /// </summary>
    public string? DestinationPage { get; internal set; }
    /// <summary>
    /// Determines if this should be treated as an animated navigation.
    /// </summary>
    public bool IsNavigationAnimated { get; private set; } = false;
    /// <summary>
    /// Determines if this should be treated as a modal navigation.
    /// </summary>
    public bool IsNavigationModal { get; internal set; } = false;
    /// <summary>
    /// Determines if we are currently navigating to a previous page.
    /// </summary>
    public bool IsNavigatingBack => NavigationMode == NavigationMode.Back;
    /// <summary>
    /// The mode of navigation we are using.
    /// </summary>
    public NavigationMode NavigationMode { get; internal init; } = NavigationMode.Unknown;

    /// <summary>
    /// Creates a new instance of <see cref="NavigationParameters"/>.
    /// </summary>
    /// <param name="mode">The navigation mode.</param>
    /// <param name="destination">The destination page for the navigation.</param>
    /// <param name="useModalNavigation">Whether this is a modal navigation or not.</param>
    /// <param name="animated">Whether this is an animated navigation or not.</param>
    public static NavigationParameters CreateFrom(NavigationMode mode, string destination, bool useModalNavigation, bool animated)
    {
        // NavigationMode is init-only, so it can be given only here at construction. The overload
        // below keeps whatever mode existing parameters already have.
        var parameters = new NavigationParameters
        {
            NavigationMode = mode,
        };
        return CreateFrom(parameters, destination, useModalNavigation, animated);
    }

    /// <summary>
    /// Creates a new instance of <see cref="NavigationParameters"/>.
    /// </summary>
    /// <param name="parameters">The generic <see cref="NavigationParameters"/> used to store and convert the data from one action to another.</param>
    /// <param name="destination">The destination page for the navigation.</param>
    /// <param name="useModalNavigation">Whether this is a modal navigation or not.</param>
    /// <param name="animated">Whether this is an animated navigation or not.</param>
    public static NavigationParameters CreateFrom(NavigationParameters? parameters, string destination, bool useModalNavigation, bool animated)
    {
        // The passed instance is changed in place and returned, not copied. A subtype such as
        // TaskCompletionNavigationParameters keeps its type and its TaskCompletion. With null, a
        // new instance gets NavigationMode.Unknown.
        parameters ??= new();
        parameters.DestinationPage = destination;
        parameters.IsNavigationModal = useModalNavigation;
        // Only CreateFrom can set this, because the setter is private.
        parameters.IsNavigationAnimated = animated;

        return parameters;
    }
}
