using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// All overloads share one dedicated thread, so queued work runs one item at a time and a
    /// blocking item delays everything behind it. An async lambda binds to the
    /// Func&lt;Task&lt;T&gt;&gt; or Func&lt;Task&gt; overload, so the returned task completes with
    /// the inner result instead of wrapping another task.
    /// </summary>
    public interface ISingleThreadTaskQueue
    {
        /// <summary>
        /// Queues an asynchronous task to be executed on a dedicated single thread.
        /// </summary>
        /// <typeparam name="T">The type of the result value returned by the task.</typeparam>
        /// <param name="taskFn">A function that returns a task to be executed.</param>
        /// <returns>A task that represents the completion of the queued task.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="taskFn"/> is null.</exception>
        Task<T> Enqueue<T>(Func<Task<T>> taskFn);

        /// <summary>
        /// Queues an asynchronous task to be executed on a dedicated single thread.
        /// </summary>
        /// <param name="taskFn">A function that returns a task to be executed.</param>
        /// <returns>A task that represents the completion of the queued task.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="taskFn"/> is null.</exception>
        Task Enqueue(Func<Task> taskFn);

        /// <summary>
        /// Queues a function to be executed on a dedicated single thread.
        /// </summary>
        /// <typeparam name="T">The type of the result value returned by the function.</typeparam>
        /// <param name="fn">The function to be executed.</param>
        /// <returns>A task that represents the completion of the queued function.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="fn"/> is null.</exception>
        Task<T> Enqueue<T>(Func<T> fn);

        /// <summary>
        /// Queues an action to be executed on a dedicated single thread.
        /// </summary>
        /// <param name="fn">The action to be executed.</param>
        /// <returns>A task that represents the completion of the queued action.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="fn"/> is null.</exception>
        Task Enqueue(Action fn);
    }
}
