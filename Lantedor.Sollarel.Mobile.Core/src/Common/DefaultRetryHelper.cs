/*
 * Runs the delegate on the thread pool and keeps retrying after every exception, waiting
 * retryDelayInMs between tries, until it returns a value. Cancellation is checked only before each
 * attempt, where it returns default(T), so a delay that has already started runs to the end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
	/// <summary>
	/// Default retry logic.
	/// </summary>
	public class DefaultRetryHelper : IRetryHelper
	{
		/// <inheritdoc />
		public Task<T> ExecuteWithRetry<T>(Func<Task<T>> methodToExecute, CancellationToken token, int retryDelayInMs)
		{
		    // If the token is already cancelled before Task.Run starts, the returned task is
		    // itself cancelled and awaiting it throws rather than yielding default.
		    return Task.Run(async () =>
		                    {
		                        do
		                        {
		                            try
		                            {
		                                if (token.IsCancellationRequested)
		                                {
		                                    return default (T);
		                                }

		                                return await methodToExecute();
		                            }
                                    catch (Exception)
                                    {
                                        await Task.Delay(retryDelayInMs);
                                    }
		                        }
		                        while (true);
                            }, token);
		}
	}
}
