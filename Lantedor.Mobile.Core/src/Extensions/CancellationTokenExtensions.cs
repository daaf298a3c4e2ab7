using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions for <see cref="CancellationToken"/>
/// </summary>
public static class CancellationTokenExtensions
{
    /// <summary>
    /// Waits the asynchronous for cancellation.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="probingDelay">The probing delay.</param>
    /// <returns></returns>
    public static async Task WaitForCancellationAsync(this CancellationToken cancellationToken, int probingDelay = 500)
    {
        // Polls rather than registering a callback, so it completes up to probingDelay ms after
        // cancellation. It never throws on cancellation and never completes if the token is never
        // cancelled.
        while (!cancellationToken.IsCancellationRequested)
        {
            await Task.Delay(probingDelay);
        }
    }
}
