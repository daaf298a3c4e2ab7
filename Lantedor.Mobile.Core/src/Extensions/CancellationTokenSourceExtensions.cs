using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions for <see cref="CancellationTokenSource"/>
/// </summary>
public static class CancellationTokenSourceExtensions
{
    /// <summary>
    /// Waits the asynchronous for cancellation.
    /// </summary>
    /// <param name="cancellationTokenSource">The cancellation token source.</param>
    /// <param name="probingDelay">The probing delay.</param>
    /// <returns></returns>
    public static async Task WaitForCancellationAsync(this CancellationTokenSource cancellationTokenSource, int probingDelay = 500)
    {
        // Polls IsCancellationRequested every probingDelay ms. Completion lags cancellation by up
        // to that delay, and no OperationCanceledException is thrown.
        while (!cancellationTokenSource.IsCancellationRequested)
        {
            await Task.Delay(probingDelay);
        }
    }
}
