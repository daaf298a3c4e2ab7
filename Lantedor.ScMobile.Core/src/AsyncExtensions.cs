/*
 * Wraps a cancellation token in a task that ends canceled once the token is canceled and otherwise
 * never completes.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core
{
    public static class AsyncExtensions
    {
        public static Task AsTask(this CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            cancellationToken.Register(() => tcs.TrySetCanceled(), useSynchronizationContext: false);
            return tcs.Task;
        }
    }
}
