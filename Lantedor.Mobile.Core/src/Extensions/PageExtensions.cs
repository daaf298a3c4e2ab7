namespace Lantedor.Mobile.Core.Extensions;

using Microsoft.Maui.Controls;

/// <summary>
/// Page Extensions.
/// </summary>
public static class PageExtensions
{
    /// <summary>
    /// Gets all the children of the specified page that are of type <typeparamref name="T"/> and not the BindingContext.
    /// It also returns sub-children BindingContexts.
    /// This Includes all the objects of type T that are not the page BindingContext and the BindingContexts of its children.
    /// This way the page controls, any list items or same type items for example, external ViewModels for child views that might not be linked directly are included.
    /// </summary>
    /// <typeparam name="T">The Type of the objects it should gather.</typeparam>
    /// <param name="page">The Page to analyze.</param>
    /// <param name="onlyReturnViewModels">If true, the collection will include only view models that are not the page binding context or child binding contexts. If false, all items of type T will be included, using the BindingContext if it is not the same as theirselves and not the page BindingContext..</param>
    /// <returns>Returns the IEnumerable of all children that are of type <typeparamref name="T"/>.</returns>
    public static IEnumerable<T> GetChildren<T>(this Page page, bool onlyReturnViewModels = true)
        where T : class
    {
        // This is an iterator, so the null check runs on first enumeration, not at the call.
        if (page is null)
        {
            yield break;
        }

        // Tracks already referenced objects.
        HashSet<object> processed = new();

        // Define the page context to exclude it later.
        var parentBindingContext = page.BindingContext;
        var children = page.FindElementChildren<Element>();

        foreach (var child in children)
        {
            // Check all children binding contexts
            if (child.BindingContext is T childContext)
            {
                // And retrun only non-parent contexts
                if (parentBindingContext != childContext && processed.Add(childContext))
                {
                    // The parent comparison is by reference, but the processed set uses Equals.
                    // Contexts that override Equals may therefore be returned only once.
                    yield return childContext;
                }
            }

            // Optionally return the children themselves
            if (!onlyReturnViewModels && child is T childT && processed.Add(childT))
            {
                // The processed set is shared with the contexts above, so an object that is both a
                // child and a child's context is returned once.
                yield return childT;
            }
        }
    }
}
