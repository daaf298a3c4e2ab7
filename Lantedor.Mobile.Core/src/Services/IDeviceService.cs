/*
 * Obsolete main-thread dispatch, replaced by IThreadService. It takes either a fire-and-forget
 * Action or a synchronous or asynchronous function yielding T, returned as a Task.
 */
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IDeviceService
    {
        [Obsolete("Use IThreadService instead", false)]
        void BeginInvokeOnMainThread(Action action);

        [Obsolete("Use IThreadService instead", false)]
        Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> action);

        [Obsolete("Use IThreadService instead", false)]
        Task<T> BeginInvokeOnMainThreadAsync<T>(Func<Task<T>> action);
    }
}
