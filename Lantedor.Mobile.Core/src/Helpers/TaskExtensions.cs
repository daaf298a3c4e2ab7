/*
 * Lets a caller stop awaiting a task when a token is cancelled, without stopping the task itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.Mobile.Core.Helpers
{
    public static class TaskExtensions
    {
        #region Methods
        #region Public
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken) {
            var tcs = new TaskCompletionSource<bool>();
            // Cancellation completes tcs and ends the WhenAny, and disposing the registration
            // detaches the callback.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs)) {
                if (task != await Task.WhenAny(task, tcs.Task).ConfigureAwait(false)) {
                    // The abandoned task keeps running, and a later fault is observed and logged
                    // at debug level.
                    task.ContinueWith(t => {
                        var ex = t.Exception;
                        Logger.TraceDebug($"Exception occured in an already cancelled task: {ex.ToString()}");
                    }, TaskContinuationOptions.OnlyOnFaulted);
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            // The task has already finished here, so awaiting it returns its result or rethrows
            // its exception.
            return await task.ConfigureAwait(false);
        }
        #endregion
        #endregion
    }
}
