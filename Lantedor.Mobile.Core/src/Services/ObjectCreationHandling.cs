namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Describes how to create a new object that uses the <see cref="IGeneNavigationService"/> and <see cref="IObjectCreationHandlingService"/>.
    /// </summary>
    /// <remarks>
    /// This property can be used to make pages or services take advantage of <see cref="NavigationType"/> on page navigation.
    /// Check the <see cref="NavigationType"/> documentation for more information.
    /// </remarks>
    public enum ObjectCreationHandling
    {
        /// <summary>
        /// Automatically selects a creation type based on the navigation type given in the object's constructor.
        /// </summary>
        Auto,

        /// <summary>
        /// Forces the reuse of an old instance when trying to navigate to it, regardless of whether it was found through the OS navigation structure or the shell navigation.
        /// Note that reuse might not be possible, for instance, if the page target get removed via a '.pop' before getting to the ability to reuse the pages.
        /// </summary>
        Reuse,

        /// <summary>
        /// Forces the creation of a new object regardless of whether it was found through the OS navigation structure or the shell navigation.
        /// This forces the old instance, if any, to be garbage collected.
        /// </summary>
        Replace
    }
}
