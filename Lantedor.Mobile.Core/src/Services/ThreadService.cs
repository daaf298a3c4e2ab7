/*
 * Wraps thread switching: background helpers run work inline when already on a background thread
 * and otherwise hand it to Task.Run, while main-thread helpers delegate to the MainThread helper.
 */
namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc/>
internal sealed class ThreadService : IThreadService
{
    public Task InvokeOnBackgroundThreadAsync(Action actionToExecute)
    {
        // IsBackground is a per-thread flag, so a foreground worker thread still goes through
        // Task.Run; when run inline, exceptions are thrown straight to the caller instead of
        // faulting a task.
        bool isBackgroundThread = Thread.CurrentThread.IsBackground;

        if (isBackgroundThread)
        {
            actionToExecute();

            return Task.CompletedTask;
        }
        else
        {
            return Task.Run(actionToExecute);
        }
    }

    public Task<T> InvokeOnBackgroundThreadAsync<T>(Func<T> functionToExecute)
    {
        bool isBackgroundThread = Thread.CurrentThread.IsBackground;

        if (isBackgroundThread)
        {
            var result = functionToExecute();

            return Task.FromResult(result);
        }
        else
        {
            return Task.Run(functionToExecute);
        }
    }

    public Task InvokeOnBackgroundThreadAsync(Func<Task> taskProvider)
    {
        bool isBackgroundThread = Thread.CurrentThread.IsBackground;

        if (isBackgroundThread)
        {
            // Invoked directly, so an exception thrown before the delegate's first await escapes
            // this call rather than the returned task.
            return taskProvider();
        }
        else
        {
            return Task.Run(taskProvider);
        }
    }

    public Task<T> InvokeOnBackgroundThreadAsync<T>(Func<Task<T>> taskProvider)
    {
        bool isBackgroundThread = Thread.CurrentThread.IsBackground;

        if (isBackgroundThread)
        {
            return taskProvider();
        }
        else
        {
            return Task.Run(taskProvider);
        }
    }

    public void QueueOnMainThread(Action actionToExecute)
    {
        if (MainThread.IsMainThread)
        {
            // On the main thread the action is posted through the current synchronization context,
            // so it runs later instead of inline; a context must be installed.
            SynchronizationContext.Current!.Post(_ =>
            {
                actionToExecute();
            }, null);
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(actionToExecute);
        }
    }

    /// <summary>
    /// Only queues the action and returns before it runs.
    /// </summary>
    public void InvokeOnMainThread(Action actionToExecute)
    {
        MainThread.BeginInvokeOnMainThread(actionToExecute);
    }

    public Task InvokeOnMainThreadAsync(Action actionToExecute)
    {
        return MainThread.InvokeOnMainThreadAsync(actionToExecute);
    }

    public Task<T> InvokeOnMainThreadAsync<T>(Func<T> functionToExecute)
    {
        return MainThread.InvokeOnMainThreadAsync(functionToExecute);
    }

    public Task InvokeOnMainThreadAsync(Func<Task> taskProvider)
    {
        return MainThread.InvokeOnMainThreadAsync(taskProvider);
    }

    public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> taskProvider)
    {
        return MainThread.InvokeOnMainThreadAsync(taskProvider);
    }
}
