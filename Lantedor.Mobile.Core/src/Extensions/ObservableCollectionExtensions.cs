using System.Collections.ObjectModel;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions on <see cref="ObservableCollection{T}"/> objects
/// and their inheriting objects.
/// Invokes PropertyChanged and CollectionChanged events after adding item(s).
/// </summary>
public static class ObservableCollectionExtensions
{
    /// <summary>
    /// Adds a range of items to the collection.
    /// </summary>
    /// <param name="collection">The observable collection to add items to.</param>
    /// <param name="items">The enumerable number of items to be added.</param>
    /// <typeparam name="T">The type of elements contained in the collection.</typeparam>
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        // Each Add raises its own CollectionChanged event, so N items cause N notifications.
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }

    /// <summary>
    /// Attempts to find an item in the collection that matches the specified condition.
    /// </summary>
    /// <remarks>If more than one item matches the predicate, only the first match is returned. Exceptions
    /// thrown by the search predicate are caught internally and do not propagate to the caller.</remarks>
    /// <typeparam name="T">The type of elements contained in the collection. Must be a reference type.</typeparam>
    /// <param name="collection">The collection of items to search. Cannot be null.</param>
    /// <param name="result">When this method returns, contains the first item in the collection that matches the search predicate, if found --  otherwise, the default value for type <typeparamref name="T"/>.</param>
    /// <param name="searchPredicate">A function that defines the condition to match for locating an item in the collection. Cannot be null.</param>
    /// <returns>true if a matching item is found in the collection; otherwise, false.</returns>
    public static bool TryFind<T>(this ObservableCollection<T> collection, out T? result, Func<T, bool> searchPredicate)
        where T : class
    {
        // Result stays null whenever false is returned.
        result = null;

        // Did not use Linq method to avoid throwing exceptions.
        // We do not know the T properties, managed searching with try and catch
        foreach (var item in collection)
        {
            // Only the predicate is guarded. Modifying the collection during the search still
            // throws from the enumerator.
            try
            {
                // The first match in collection order wins.
                if (searchPredicate(item))
                {
                    result = item;
                    return true;
                }
            }
            catch (Exception)
            {
                // we don't want to collapse the execution of the foreach, the searchPredicate can throw an exception because of invalid BindingContext (null cast). We don't need to report this exception.
            }
        }

        return false;
    }
}
