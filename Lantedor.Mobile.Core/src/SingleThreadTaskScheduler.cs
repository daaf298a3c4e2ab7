/*
 * Runs every queued task on one dedicated thread started in the constructor, which drains a
 * blocking queue until adding is completed. UnsafeStopAsync stops new queuing, waits for the
 * thread to signal through the completion source that its loop ended, then joins it.
 */
namespace Lantedor.Mobile.Core;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public sealed class SingleThreadTaskScheduler : TaskScheduler
{
    private readonly BlockingCollection<Task> _taskQueue = new();
    private readonly TaskCompletionSource<bool> _tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly Thread _thread;

    public int ThreadId => _thread.ManagedThreadId;

    public ThreadState ThreadState => _thread.ThreadState;

    public SingleThreadTaskScheduler()
    {
        _thread = new(InternalProcessingThread);
        _thread.Start();
    }

    public async Task UnsafeStopAsync()
    {
        _taskQueue.CompleteAdding();
        await _tcs.Task;        // await for thread to complete execution
        _thread.Join();         // Ensure its fully completed before returning.
    }

    protected override IEnumerable<Task> GetScheduledTasks()
    {
        return _taskQueue;
    }

    protected override void QueueTask(Task task)
    {
        _taskQueue.Add(task);
    }

    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
    {
        // Inline execution is allowed only when the caller is already the scheduler's own thread,
        // so tasks never run on any other thread.
        return Thread.CurrentThread == _thread && TryExecuteTask(task);
    }

    private void InternalProcessingThread()
    {
        try
        {
            foreach (var task in _taskQueue.GetConsumingEnumerable())
            {
                _ = TryExecuteTask(task);
            }
        }
        finally
        {
            // Set in finally so UnsafeStopAsync's await completes even if the loop ends by
            // exception; continuations run asynchronously, off this thread.
            _tcs.SetResult(true);
        }
    }
}
