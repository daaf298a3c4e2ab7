using System.Collections;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks.Dataflow;

namespace Lantedor.Mobile.Core.Extensions;

#nullable enable

/// <summary>
/// Extension methods to manage collection manipulations.
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Iterate a IEnumerable.
    /// </summary>
    /// <typeparam name="T">Type of the item of the list.</typeparam>
    /// <param name="data">IEnumerable of T.</param>
    /// <param name="func">Function to execute on each item.</param>
    public static void ForEach<T>(this IEnumerable<T>? data, Action<T> func)
    {
        // A null source is treated as empty, and func is never invoked.
        if (data == null)
        {
            return;
        }

        foreach (var item in data)
        {
            func(item);
        }
    }

    /// <summary>
    /// Execute a select recursively.
    /// </summary>
    /// <typeparam name="T">Type of the item of the list.</typeparam>
    /// <param name="source">The source list.</param>
    /// <param name="selector">Selector to extract a list from T.</param>
    /// <returns>A IEnumerable(T).</returns>
    public static IEnumerable<T> SelectRecursive<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector)
    {
        // The set uses the default equality of T. An item equal to one already visited is skipped
        // along with its subtree, so cycles end.
        return SelectRecursive(source, selector, new HashSet<T>());
    }

    /// <summary>
    /// Converts the specified enumerable sequence of elements to a read-only list by copying its elements
    /// into a new list.
    /// </summary>
    /// <typeparam name="T">The type of elements in the sequence.</typeparam>
    /// <param name="enumerable">The sequence of elements to convert to a read-only list.</param>
    /// <returns>A new IReadOnlyList(T) containing the elements of the specified sequence.</returns>
    public static IReadOnlyList<T> ToReadOnlyList<T>(this IEnumerable<T> enumerable)
    {
        // This always copies, so later changes to the source are not visible in the result.
        return new List<T>(enumerable).AsReadOnly();
    }

    /// <summary>
    /// Converts the specified non-generic enumerable sequence to a read-only list, creating a copy of the elements if
    /// necessary.
    /// </summary>
    /// <remarks>Use this method to ensure you receive a read-only collection regardless of the input type.
    /// If the input is already a read-only list, it is returned without copying. For other input types, the
    /// implementation attempts to avoid unnecessary copying when possible. Otherwise, a new read-only list is created
    /// that contains the same elements.</remarks>
    /// <param name="enumerable">The sequence of objects to convert to a read-only list. Must not be null.</param>
    /// <returns>An IReadOnlyList(T) containing the elements of the input sequence.</returns>
    public static IReadOnlyList<object> ToReadOnlyList(this IEnumerable enumerable)
    {
        // If it is already a readonly list, return it as is
        if (enumerable is IReadOnlyList<object> readOnlyList)
        {
            // The same instance is returned, so later mutations by its owner are visible to the
            // caller.
            return readOnlyList;
        }

        // Try non-generic list implementation
        if (enumerable is IList list)
        {
            // This is a view over the list, not a copy. List<object> implements both IList and
            // IList<object>, so it is handled here because this check comes first.
            return new ListAsReadOnlyList(list);
        }

        // Try generic list implementation
        if (enumerable is IList<object> genericList)
        {
            // Only reached by IList<object> implementations that lack the non-generic IList.
            return new GenericListAsReadOnlyList<object>(genericList);
        }

        // Try list implementation for all generic list interfaces
        //
        // This is required because 'IList<T>' doesn't implement 'IList<object>', but only 'IList' (as of C# version 12)
        // Any further generic list interfaces, that come after this, will get a wrapper in an analogous way 
        if (enumerable.GetType().GetTypeInfo().ImplementedInterfaces
            .Where(iface => iface.Name == typeof(IList<>).Name && iface.GetGenericTypeDefinition() == typeof(IList<>)) // Does implement IList<>?
            .Select(iface => new // Create a list of tuples of interface and wrapper type with correct generic type parameter
            {
                type = typeof(GenericListAsReadOnlyList<>).MakeGenericType(iface.GenericTypeArguments[0]),
                iface
            })
            .Select(a => Activator.CreateInstance(a.type, enumerable))
            .FirstOrDefault() // Take the result of the first successful creation of a wrapper type (this should be the only one)
            is IReadOnlyList<object> gListIList)
        {
            // Only reached by types that implement some IList<T> but not IList, because List<T> is
            // already caught above. The wrapper is built by reflection on every call, and
            // value-type elements are boxed on every indexer access.
            return gListIList;
        }

        // If we go here, we couldn't make use of any IList implementation
        // Warning: This might be a performance bottleneck!
        return enumerable.Cast<object>().ToArray(); // doesn't make sense to define our own IList wrapper
    }

    /// <summary>
    /// List wrapper for (generic) IList implementations.
    /// </summary>
    /// <typeparam name="T">Type of IList implementation.</typeparam>
    private class GenericListAsReadOnlyList<T> : IReadOnlyList<object>
    {
        /// <summary>
        /// The wrapped enumerable.
        /// </summary>
        private readonly IList<T> _list;

        /// <summary>
        /// Wraps IList implementations for read-only access.
        /// </summary>
        /// <param name="list">The IList implementation.</param>
        public GenericListAsReadOnlyList(IList<T> list)
        {
            // Only the reference is stored, so the wrapper reflects later changes to the wrapped
            // list.
            _list = list;
        }

        /// <summary>
        /// Returns the value at the given index.
        /// </summary>
        /// <param name="index">The index for which to return the value.</param>
        /// <returns>Returns the value at the given index.</returns>
        public object this[int index] => this._list[index];

        /// <summary>
        /// Returns the number of elements of the wrapped iList.
        /// </summary>
        public int Count => this._list.Count;

        /// <summary>
        /// Return an enumerator for the wrapped IList.
        /// </summary>
        /// <returns>An enumerator for the wrapped IList.</returns>
        public IEnumerator<object> GetEnumerator() => this._list.Cast<object>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>
    /// List wrapper for non-generic IList implementations.
    /// </summary>
    private class ListAsReadOnlyList : IReadOnlyList<object>
    {
        /// <summary>
        /// The wrapped enumerable.
        /// </summary>
        private readonly IList _list;

        /// <summary>
        /// Wraps IList implementations for read-only access.
        /// </summary>
        /// <param name="list">The IList implementation.</param>
        internal ListAsReadOnlyList(IList list)
        {
            // Only the reference is stored, so the wrapper reflects later changes to the wrapped
            // list.
            _list = list;
        }

        /// <summary>
        /// Returns the value at the given index.
        /// </summary>
        /// <param name="index">The index for which to return the value.</param>
        /// <returns>Returns the value at the given index.</returns>
        public object this[int index] => this._list[index];

        /// <summary>
        /// Returns the number of elements of the wrapped iList.
        /// </summary>
        public int Count => this._list.Count;

        /// <summary>
        /// Return an enumerator for the wrapped IList.
        /// </summary>
        /// <returns>An enumerator for the wrapped IList.</returns>
        public IEnumerator<object> GetEnumerator() => this._list.Cast<object>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>
    /// Iterate in parallel on a collection.
    /// </summary>
    /// <typeparam name="T">Enumerable type.</typeparam>
    /// <param name="source">Source collection.</param>
    /// <param name="body">Concurrent task.</param>
    /// <param name="maxDegreeOfParallelism">Maximum degree of parallelism.</param>
    /// <param name="ensureOrdered">Ensure order of the items.</param>
    /// <param name="scheduler">Task scheduler to use.</param>
    /// <returns>Asynchronous task.</returns>
    public static Task AsyncParallelForEach<T>(
        this IEnumerable<T> source,
        Func<T, Task> body,
        int maxDegreeOfParallelism = DataflowBlockOptions.Unbounded,
        bool ensureOrdered = false,
        TaskScheduler? scheduler = default)
    {
        // The default Unbounded (-1) lets the block run every posted item concurrently. Pass a
        // positive value to throttle.
        var options = new ExecutionDataflowBlockOptions
        {
            MaxDegreeOfParallelism = maxDegreeOfParallelism,
            EnsureOrdered = ensureOrdered,
        };

        // A null scheduler keeps the dataflow default scheduler.
        if (scheduler is not null)
        {
            options.TaskScheduler = scheduler;
        }

        // If body throws or returns a faulted task, the block faults, stops processing the
        // remaining items, and Completion carries the exception.
        var block = new ActionBlock<T>(body, options);

        foreach (var item in source)
        {
            // The Post result is ignored. Items posted after the block has faulted are dropped
            // silently.
            block.Post(item);
        }

        // Complete must follow the last Post. Without it, Completion never finishes.
        block.Complete();
        return block.Completion;
    }

    /// <summary>
    /// Asynchronously waits for all tasks generated by the specified method over each element in an enumerable
    /// sequence, or until cancellation is requested.
    /// </summary>
    /// <remarks>All tasks are awaited even if cancellation is requested; the returned collection contains
    /// results only for tasks that complete before cancellation. This method is suitable for processing asynchronous
    /// operations over a sequence in parallel, while still supporting graceful cancellation.</remarks>
    /// <typeparam name="TEnumerableType">The type of elements in the input enumerable sequence.</typeparam>
    /// <typeparam name="TResultType">The type of the result produced by each asynchronous method invocation.</typeparam>
    /// <param name="enumerable">The enumerable sequence of elements to process.</param>
    /// <param name="asyncMethodToCall">A delegate that takes an element from the enumerable and returns a task representing an asynchronous operation
    /// that produces a result of type TResultType.</param>
    /// <param name="cancellationToken">An optional CancellationToken that can be used to request cancellation of the asynchronous operations.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an IEnumerable(TResultType) with
    /// the results of all completed tasks.</returns>
    public static async Task<IEnumerable<TResultType>?> AwaitOrCancelAsync<TEnumerableType, TResultType>(this IEnumerable<TEnumerableType> enumerable, Func<TEnumerableType, Task<TResultType>> asyncMethodToCall, CancellationToken? cancellationToken)
    {
        var results = new List<TResultType>();
        var tasks = new List<Task<TResultType>>();

        foreach (var item in enumerable)
        {
            // Every item's task is started here, before anything is awaited, so all calls run at
            // once.
            tasks.Add(asyncMethodToCall(item));
        }

        await tasks.AwaitOrCancelAsync(cancellationToken);

        foreach (var task in tasks)
        {
            // Results keep the source order. Awaiting a faulted or canceled task here rethrows its
            // exception.
            results.Add(await task);
        }

        return results;
    }

    /// <summary>
    /// Asynchronously awaits all tasks produced by applying the specified method to each element in the input
    /// enumerable, or cancels if the provided cancellation token is signaled.
    /// </summary>
    /// <typeparam name="TEnumerableType">The type of elements in the input enumerable.</typeparam>
    /// <typeparam name="TResultType">The type of results produced by the input tasks.</typeparam>
    /// <param name="enumerable">The enumerable sequence of elements to process.</param>
    /// <param name="asyncMethodToCall">A delegate that takes an element from the enumerable and returns a task whose result is an enumerable
    /// sequence.</param>
    /// <param name="cancellationToken">An optional CancellationToken that can be used to request cancellation of the asynchronous operations.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an enumerable sequence with the
    /// results of all completed input tasks. If no tasks complete before cancellation, the result is an empty
    /// sequence.</returns>
    public static async Task<IEnumerable<TResultType>?> AwaitOrCancelAsync<TEnumerableType, TResultType>(this IEnumerable<TEnumerableType> enumerable, Func<TEnumerableType, Task<IEnumerable<TResultType>>> asyncMethodToCall, CancellationToken? cancellationToken)
    {
        var results = new List<TResultType>();
        var tasks = new List<Task<IEnumerable<TResultType>>>();

        foreach (var item in enumerable)
        {
            // Every item's task is started here, before anything is awaited, so all calls run at
            // once.
            tasks.Add(asyncMethodToCall(item));
        }

        await tasks.AwaitOrCancelAsync(cancellationToken);

        foreach (var task in tasks)
        {
            // The results are flattened in source order. A task that returns a null sequence makes
            // AddRange throw ArgumentNullException.
            results.AddRange(await task);
        }

        return results;
    }

    /// <summary>
    /// Asynchronously waits for all tasks generated from the source enumerable, or cancels if the cancellation token is triggered.
    /// </summary>
    /// <typeparam name="TEnumerableType">The type of elements in the input enumerable.</typeparam>
    /// <param name="enumerable">The enumerable sequence of elements to process.</param>
    /// <param name="asyncMethodToCall">A function that takes an element of the input enumerable and returns a task to be awaited.</param>
    /// <param name="cancellationToken">An optional CancellationToken that can be used to request cancellation of the asynchronous operations.</param>
    /// <returns>A task that represents the asynchronous operation. The task completes when all tasks generated from the source enumerable are complete or a cancellation is requested.</returns>
    public static Task AwaitOrCancelAsync<TEnumerableType>(this IEnumerable<TEnumerableType> enumerable, Func<TEnumerableType, Task> asyncMethodToCall, CancellationToken? cancellationToken = default)
    {
        var tasks = new List<Task>();

        foreach (var item in enumerable)
        {
            tasks.Add(asyncMethodToCall(item));
        }

        // The task is returned directly, so exceptions thrown synchronously by asyncMethodToCall
        // surface from the loop above, not from the returned task.
        return tasks.AwaitOrCancelAsync(cancellationToken);
    }

    /// <summary>
    /// This method compares elements of the incoming array with the existing array and proposes new items to delete / delete based on a comparer.
    /// </summary>
    /// <typeparam name="T">The data type.</typeparam>
    /// <param name="existingArray">The existing array.</param>
    /// <param name="incomingArray">The array of upcoming items.</param>
    /// <param name="comparer">(Optional) <see cref="IEqualityComparer{T}"/> instance to manage the comparison operation. If not mentioned, default comparer will be used.</param>
    /// <returns>A set of items to remove and a set of items to add.</returns>
    public static (IEnumerable<T> ToAdd, IEnumerable<T> ToRemove) CompareWith<T>(this IEnumerable<T> existingArray, IEnumerable<T> incomingArray, IEqualityComparer<T>? comparer = null)
    {
        // Except is set-based and deferred, so duplicates collapse and both sequences are
        // re-evaluated on each enumeration. For example, existing {1,2,2,3} and incoming {2,4,4}
        // give ToAdd {4} and ToRemove {1,3}. A null comparer uses default equality.
        return (incomingArray.Except(existingArray, comparer), existingArray.Except(incomingArray, comparer));
    }

    /// <summary>
    /// Executes a SelectRecurse and stores already visited items in a HashSet.
    /// </summary>
    /// <typeparam name="T">Type of the item of the list.</typeparam>
    /// <param name="source">The source list.</param>
    /// <param name="selector">Selector to extract a list from T.</param>
    /// <param name="existingItems">A HashSet to track already visited items, preventing infinite recursion.</param>
    /// <returns>A IEnumerable(T).</returns>
    internal static IEnumerable<T> SelectRecursive<T>(IEnumerable<T> source, Func<T, IEnumerable<T>> selector, ISet<T> existingItems)
    {
        foreach (var item in source)
        {
            // 'add' returns 'false' when the item already exists in HashSet
            if (!existingItems.Add(item))
            {
                continue;
            }

            // The order is depth-first pre-order: a parent is yielded before its children.
            yield return item;

            // The selector runs lazily, only when enumeration moves past the item, and it must not
            // return null. Nesting depth grows with tree depth.
            foreach (var child in SelectRecursive(selector(item), selector, existingItems))
            {
                yield return child;
            }
        }
    }
}
