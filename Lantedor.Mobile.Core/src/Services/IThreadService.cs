/*
 * Runs work on the main thread or on a background thread. QueueOnMainThread and InvokeOnMainThread
 * return nothing to the caller. The Async overloads return a task the caller can await; for the
 * Func<T> and Func<Task<T>> variants, that task carries the result.
 */
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IThreadService
    {
        void QueueOnMainThread(Action actionToExecute);

        void InvokeOnMainThread(Action actionToExecute);

        Task InvokeOnMainThreadAsync(Action actionToExecute);

        Task<T> InvokeOnMainThreadAsync<T>(Func<T> functionToExecute);

        Task InvokeOnMainThreadAsync(Func<Task> taskProvider);

        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> taskProvider);

        Task InvokeOnBackgroundThreadAsync(Action actionToExecute);

        Task<T> InvokeOnBackgroundThreadAsync<T>(Func<T> functionToExecute);

        Task InvokeOnBackgroundThreadAsync(Func<Task> taskProvider);

        Task<T> InvokeOnBackgroundThreadAsync<T>(Func<Task<T>> taskProvider);
    }
}
