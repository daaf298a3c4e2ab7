using Lantedor.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using Container = Lantedor.Mobile.Core.Container;

namespace Lantedor.Mobile.Core.Extensions;

using System.Threading.Tasks;

/// <summary>
/// Utility class for executing a Task in the background and catching any exception
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// The callback runs whether the task succeeds, faults or is cancelled, since no continuation
    /// options are given. The original task is returned, not the continuation, so callers still see
    /// its own result or exception.
    /// </summary>
    public static Task OnCompletion(this Task task, Action onCompletionCallback)
    {
        // The continuation task is discarded, so an exception thrown by the callback never reaches
        // the caller.
        task.ContinueWith(_ => onCompletionCallback());

        return task;
    }

    public static void FireAndForget(this Task task)
    {
    }

    /// <summary>
    /// Behaves like void ContinueWith(Action continuationAction), but also invokes the continuation action when the task
    /// is cancelled.
    /// </summary>
    /// <param name="task">Task.</param>
    /// <param name="handler">Handler.</param>
    public static Task OnException(this Task task, Action<Exception> handler)
    {
        // NotOnRanToCompletion limits the handler to faulted or cancelled tasks. The handler is
        // passed as state rather than captured. ExecuteSynchronously runs it on the thread that
        // completes the task.
        task.ContinueWith(
                          (t, state) =>
                          {
                              // A cancelled task has no Exception, so the handler gets a new
                              // TaskCanceledException instead.
                              if (t.IsFaulted)
                                  ((Action<Exception>)state).Invoke(t.Exception.TryUnwrap());
                              else
                                  ((Action<Exception>)state).Invoke(new TaskCanceledException());
                          },
                          handler, CancellationToken.None,
                          TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
                          TaskScheduler.Default);
        return task;
    }

    /// <summary>
    /// Provides behavior like void ContinueWith(Action continuationAction), but also invokes the continuation action when the task
    /// is cancelled.
    /// </summary>
    /// <returns>The continue with.</returns>
    /// <param name="task">Task.</param>
    /// <param name="handler">Handler.</param>
    public static Task<T> OnException<T>(this Task<T> task, Action<Exception> handler)
    {
        ((Task)task).OnException(handler);
        return task;
    }

    /// <summary>
    /// Will unwrap an AggregateException (if any)
    /// </summary>
    /// <returns>The unwrap.</returns>
    /// <param name="exception">Exception.</param>
    /// <param name="recursive">If set to <c>true</c> recursive.</param>
    public static Exception TryUnwrap(this AggregateException exception, bool recursive = false)
    {
        // Only an aggregate with exactly one inner exception is unwrapped. With zero or several,
        // the aggregate itself is returned so no error is dropped. A null input returns null.
        if (exception?.InnerExceptions != null && exception.InnerExceptions.Count == 1)
        {
            var inner = exception.InnerException;
            // Recursive mode peels nested single-child aggregates. For example,
            // Aggregate(Aggregate(IOException)) yields the IOException.
            if (recursive && inner is AggregateException aggregateException && TryUnwrap(aggregateException, true) is { } unwrappedException)
            {
                inner = unwrappedException;
            }

            return inner;
        }

        return exception;
    }

    /// <summary>
    /// Allows awaiting a task (any task, even with exceptions) to be cancelled (won't cancel the task but caller doesn't wait).
    /// 
    ///     await Task.Delay (3000).WithCancellation (ct);
    /// </summary>
    /// <returns>The cancellation.</returns>
    /// <param name="task">Task.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
    {
        CancellationTokenRegistration cancellationTokenRegistration = default(CancellationTokenRegistration);
        TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
        // The registration completes the sentinel source when the token fires, and fires at once
        // if the token is already cancelled. Disposing it when the block ends detaches the
        // callback from the token.
        using (cancellationTokenRegistration = cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), completionSource))
        {
            // If the sentinel finishes first, only the wait is abandoned. The original task keeps
            // running.
            if (task != await Task.WhenAny(task, completionSource.Task))
                throw new OperationCanceledException(cancellationToken);
        }
        // Awaiting the task again rethrows its own exception and returns its result, rather than
        // the Task that WhenAny hands back.
        return await task;
    }

    /// <summary>
    /// Allows awaiting a task (any task, even with exceptions) to be cancelled after a defined timeout (won't cancel the task but caller doesn't wait).
    ///     await Task.Delay (3000).WithTimeout (TimeSpan.FromMilliseconds(1000));
    /// </summary>
    /// <param name="task">Task.</param>
    /// <param name="timeout">Cancellation token.</param>
    /// <typeparam name="TResult">The 1st type parameter.</typeparam>
    public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
    {
        using var timeoutCancellationTokenSource = new CancellationTokenSource();
        // The delay uses its own token so it can be cancelled when the real task wins, instead of
        // lingering for the full timeout.
        var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
        if (completedTask == task)
        {
            timeoutCancellationTokenSource.Cancel();
            return await task;//Very important in order to propagate exceptions
        }
        else
        {
            // The original task is not cancelled and may still complete or fault after this
            // exception.
            throw new TimeoutException("The operation has timed out.");
        }
    }

    /// <summary>
    /// Executes any task in a single-threaded scheduler.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="taskGetter"></param>
    /// <returns></returns>
    public static async Task<T> RunOnSingleThread<T>(this Func<Task<T>> taskGetter)
    {
        // A fresh scheduler is created per call and stopped in finally, so it is shut down after
        // both success and failure.
        var scheduler = new SingleThreadTaskScheduler();
        try
        {
            var factory = new TaskFactory(scheduler);

            // The inner await is a workaround to a bug in TaskFactory.Run - it will
            // return Task<Task<T>> although the Run overload should automatically unwrap it.
            return await await factory.StartNew(() => taskGetter());
        }
        finally
        {
            // Stopping runs only after the awaited work has finished or thrown, so nothing started
            // here is still queued on the scheduler.
            await scheduler.UnsafeStopAsync();
        }
    }

    /// <summary>
    /// Executes any task in a single-threaded scheduler.
    /// </summary>
    /// <param name="taskGetter"></param>
    /// <typeparam name="T"></typeparam>
    /// <exception cref="TaskCanceledException"></exception>
    public static async Task RunOnSingleThread<T>(this Func<Task> taskGetter)
    {
        var scheduler = new SingleThreadTaskScheduler();
        try
        {
            var factory = new TaskFactory(scheduler);

            // The inner await is a workaround to a bug in TaskFactory.Run - it will
            // return Task<Task<T>> although the Run overload should automatically unwrap it.
            await await factory.StartNew(() => taskGetter());
        }
        finally
        {
            // Stopped in finally for the same reason as the generic overload. The type parameter
            // is not used by this overload.
            await scheduler.UnsafeStopAsync();
        }
    }
    
    /// <summary>
    /// Helper method that allows an IEnumerable of Task to be awaited but will be cancelled if the cancellationToken is set
    /// </summary>
    /// <param name="tasks">The Tasks to execute or cancel</param>
    /// <param name="cancellationToken">The cancellation token that will be checked following a Task yielding a result</param>
    /// <returns>Whether the Task was cancelled</returns>
    public static async Task<bool> AwaitOrCancelAsync(this IEnumerable<Task> tasks, CancellationToken? cancellationToken)
    {
        // Copied so that removing finished tasks never touches the caller's sequence. An empty
        // input returns false at once.
        var tasksList = new List<Task>(tasks);
        while (tasksList.Count > 0)
        {
            var finishedTask = await Task.WhenAny(tasksList);
            // Cancellation is only checked after some task finishes. A request made while every
            // task is still pending goes unnoticed until the next one completes. A null token
            // never cancels.
            if (cancellationToken?.IsCancellationRequested == true)
            {
                // Returns without awaiting the remaining tasks, which keep running unobserved.
                return true;
            }

            tasksList.Remove(finishedTask);
        }

        return false;
    }
}
