/*
 * Tracks the pages whose callers are awaiting a navigation result, and pairs each page with an
 * action that cancels that result's TaskCompletionSource. The navigation service adds an entry
 * after pushing such a page. It cancels entries when the pages are popped or the stacks are
 * cleared, and removes an entry without cancelling it once the result has arrived. Every access to
 * the list is locked, and cancellation actions run only after the lock is released.
 */
using Lantedor.Mobile.Core.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Services;

internal sealed class CancellableNavigationTaskList
{
    private sealed record ResultTask(Page Page, Action CancellationAction);

    private readonly List<ResultTask> _list = new();

    public void AddTask<T>(Page page, TaskCompletionSource<T?> taskCompletionSource)
    {
        lock (_list)
        {
            // TrySetCanceled does nothing if the result was already set, so a late cancellation
            // does not throw.
            _list.Add(new ResultTask(page, CancellationAction: () => taskCompletionSource.TrySetCanceled()));
        }
    }

    public bool RemoveTask(Page? page)
    {
        if (page is null)
        {
            return false;
        }

        // Returns true only if an entry for the page was still registered. Only the first match is
        // removed, and its task is not cancelled.
        lock (_list)
        {
            var index = _list.FindIndex(task => task.Page == page);
            if (index >= 0)
            {
                _list.RemoveAt(index);
                return true;
            }
        }

        return false;
    }

    public void CancelAllTask()
    {
        ResultTask[] toDispatch;
        lock (_list)
        {
            // The list is copied and cleared under the lock, so continuations of the cancelled
            // tasks, which may run synchronously, do not execute while the lock is held.
            toDispatch = _list.ToArray();
            _list.Clear();
        }

        toDispatch.ForEach(task => task.CancellationAction());
    }

    public void CancelTaskForPage(Page page)
    {
        if (page is null)
        {
            return;
        }

        ResultTask? toDispatch = null;
        lock (_list)
        {
            var index = _list.FindIndex(task => task.Page == page);
            if (index >= 0)
            {
                toDispatch = _list[index];
                _list.RemoveAt(index);
            }
        }

        toDispatch?.CancellationAction();
    }
}
