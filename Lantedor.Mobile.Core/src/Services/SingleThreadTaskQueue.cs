/*
 * Starts every queued item through a TaskFactory bound to a SingleThreadTaskScheduler and exposes
 * that scheduler's thread details.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc/>
internal class SingleThreadTaskQueue : ISingleThreadTaskQueue
{
    private readonly SingleThreadTaskScheduler _scheduler = new SingleThreadTaskScheduler();
    private readonly TaskFactory _factory;

    public SingleThreadTaskQueue() =>
        _factory = new TaskFactory(_scheduler);

    /// <summary>
    /// Unwrap makes the returned task complete when the async delegate's own task completes, not
    /// when the delegate merely returns it.
    /// </summary>
    public Task<T> Enqueue<T>(Func<Task<T>> taskFn) => _factory.StartNew(taskFn).Unwrap();
    public Task Enqueue(Func<Task> taskFn) => _factory.StartNew(taskFn).Unwrap();
    public Task<T> Enqueue<T>(Func<T> fn) => _factory.StartNew(fn);
    public Task Enqueue(Action fn) => _factory.StartNew(fn);
    public int ThreadId => _scheduler.ThreadId;
    public ThreadState ThreadState => _scheduler.ThreadState;
    public Task UnsafeStopAsync() => _scheduler.UnsafeStopAsync();
}
