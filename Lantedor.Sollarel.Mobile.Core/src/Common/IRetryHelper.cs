/*
 * Runs an async function under a cancellation token, with a millisecond delay setting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public interface IRetryHelper
    {
        Task<T> ExecuteWithRetry<T>(Func<Task<T>> methodToExecute, CancellationToken token, int retryDelayInMs);
    }
}
