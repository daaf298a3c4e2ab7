/*
 * Wraps a task so a binding can show a fallback until the task finishes. Result gives the task's
 * result only after it ran to completion, and the default value otherwise. For a task that has not
 * finished, a continuation raises PropertyChanged for Result once it ends. That continuation runs
 * on the caller's synchronization context when one exists.
 */
using System.Threading;

namespace Lantedor.Mobile.Core.Mvvm;

public class BindableTask<TResult> : System.ComponentModel.INotifyPropertyChanged
{
    private readonly TResult _defaultValue;

    private readonly System.Threading.Tasks.Task<TResult> _task;

    /// <summary>
    /// A faulted or cancelled task keeps returning the default value.
    /// </summary>
    public TResult Result => (_task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion) ? _task.Result : (_defaultValue ?? default(TResult));

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public BindableTask(System.Threading.Tasks.Task<TResult> task, TResult defaultValue)
    {
        _task = task;
        _defaultValue = defaultValue;
        if (!task.IsCompleted)
        {
            var scheduler = SynchronizationContext.Current == null ? System.Threading.Tasks.TaskScheduler.Current : System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            task.ContinueWith(delegate(System.Threading.Tasks.Task<TResult> completedTask)
            {
                var propertyChanged = PropertyChanged;
                if (propertyChanged != null && completedTask.IsCompleted)
                {
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Result"));
                }
            }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously, scheduler);
        }
    }
}
