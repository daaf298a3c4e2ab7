namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Describes how to treat the target page when it the navigation request comes from a platform implementation,
    /// as in, when the user navigates through the OS navigation structure (Back button, swipe, gesture, etc).
    /// </summary>
    public enum NavigationType
    {
        /// <summary>
        /// On page navigation, the target page is added to its dedicated stack.
        /// </summary>
        Add,

        /// <summary>
        /// On page navigation, the target page is added to its dedicated stack the stack is cleared beforehand.
        /// </summary>
        RemoveAllPage
    }
}
