/*
 * Runs an HTTP operation up to a given number of attempts, waiting a fixed delay between them. It
 * returns a 2xx response, a status listed in s_noRetryStatusCodes, or whatever the last attempt
 * returned. Other statuses and exceptions lead to another attempt. An exception escapes on the
 * last attempt, or when it is an OperationCanceledException whose token has been cancelled.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.Mobile.Core.Http
{
    public static class HttpClientRetryHelper
    {
        /// <summary>
        /// Authentication failures and redirects are returned at once, with no further attempts.
        /// </summary>
        private static readonly IList<HttpStatusCode> s_noRetryStatusCodes = new List<HttpStatusCode> {
            HttpStatusCode.Forbidden,
            HttpStatusCode.Unauthorized,
            HttpStatusCode.Moved,
            HttpStatusCode.MovedPermanently,
            HttpStatusCode.Found,
            HttpStatusCode.Redirect
        };

        private static bool IsSuccessStatusCode(HttpStatusCode statusCode)
        {
            return (int)statusCode >= 200 && (int)statusCode <= 299;
        }

        public static async Task<HttpResponseInformation> RetryOnExceptionAsync (int times, TimeSpan delay, string debugUri, Func<Task<HttpResponseInformation>> operation, CancellationToken? cancellationToken = null)
        {
            // times must be at least 1; otherwise ArgumentOutOfRangeException is thrown.
            if (times <= 0) {
                throw new ArgumentOutOfRangeException(nameof(times));
            }

            if (cancellationToken.HasValue) {
                // The token is checked only here, so later attempts depend on operation honouring
                // it.
                cancellationToken.Value.ThrowIfCancellationRequested();
            }

            HttpResponseInformation response = null;
            var willRetry = true;
            var attempts = 0;

            do {
                try {
                    attempts++;
                    // A null response throws at the status check below and is then handled like
                    // any other failed attempt.
                    response = await operation().ConfigureAwait(false);

                    // Example: times = 3 with statuses 500, 500 and 500 returns the third 500
                    // response, after two delays.
                    if (IsSuccessStatusCode(response.StatusCode) || s_noRetryStatusCodes.Contains(response.StatusCode) || attempts >= times) {
                        Logger.TraceInformation("{0} - {1} - Successful call. Retry# {2} with status code: {3}.", typeof(HttpClientRetryHelper).FullName, debugUri, attempts.ToString(), response.StatusCode);
                        willRetry = false;
                    }
                    else {
                        Logger.TraceError("{0} - {1} - Retry# {2} with status code: {3}.", typeof(HttpClientRetryHelper).FullName, debugUri, attempts.ToString(), response.StatusCode);
                        Logger.TraceInformation("///// DELAY(1)");
                        await Task.Delay(delay);
                    }
                } catch(Exception e) {
                    Logger.TraceError("{0} - {1} - Retry# {2} - {3}", typeof(HttpClientRetryHelper).FullName, debugUri, attempts.ToString(), e.ToString());
                    
                    // An OperationCanceledException whose token is not cancelled is retried like
                    // any other error.
                    if (attempts >= times || (e is OperationCanceledException && ((OperationCanceledException)(e)).CancellationToken.IsCancellationRequested))
                    {
                        throw;
                    }
                    Logger.TraceInformation("///// DELAY(2)");
                    await Task.Delay(delay);
                }
            }while (willRetry);

            return response;
        }
    }
}
