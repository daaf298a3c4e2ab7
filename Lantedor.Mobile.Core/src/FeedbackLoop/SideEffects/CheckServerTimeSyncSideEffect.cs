using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Services.Analytics;
using Lantedor.Mobile.Core.Timers;

using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.FeedbackLoop.SideEffects;

/// <summary>
/// Side effect to check server time sync.
/// </summary>
public sealed class CheckServerTimeSyncSideEffect
{
    private readonly IHttpsRequestService _httpRequestService;
    private readonly ITimeProvider _timeProvider;
    private readonly IAnalyticsService _analyticsService;
    private readonly ILogger _logger;

    /// <summary>
    /// Format for RFC1123
    /// </summary>
    internal const string Rfc1123DateTimeFormat = "R";

    /// <summary>
    /// Initialize a new instance of the <see cref="CheckServerTimeSyncSideEffect"/> class.
    /// </summary>
    /// <param name="httpsRequestService">The https request service.</param>
    /// <param name="timeProvider">The time provider.</param>
    /// <param name="analyticsService">The analytics service.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    public CheckServerTimeSyncSideEffect(
        IHttpsRequestService httpsRequestService,
        ITimeProvider timeProvider,
        IAnalyticsService analyticsService,
        ILoggerFactory loggerFactory)
    {
        _httpRequestService = httpsRequestService;
        _timeProvider = timeProvider;
        _analyticsService = analyticsService;
        _logger = loggerFactory.CreateLogger<CheckServerTimeSyncSideEffect>();
    }

    /// <summary>
    /// Executes the side effect for the specified server URLs asynchronously.
    /// </summary>
    /// <param name="serverUrls">The server URLs.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    public Task ExecuteAsync(IEnumerable<string> serverUrls, CancellationToken cancellationToken)
    {
        // Errors for each URL are caught and logged inside the single-URL overload. One failing
        // server therefore doesn't fault the combined task.
        return Task.WhenAll(serverUrls.Select(serverUrl => ExecuteAsync(serverUrl, cancellationToken)));
    }
    
    /// <summary>
    /// Executes the side effect for the specified server URL asynchronously.
    /// </summary>
    /// <param name="serverUrl">The server URL.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    public async Task ExecuteAsync(string serverUrl, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpRequestService.GetAsync(serverUrl, cancellationToken);

            // Without a Date header, no event is tracked.
            if (response.Headers.Date.HasValue)
            {
                var mobileTime = _timeProvider.Now.ToUniversalTime();
                // HTTP Date headers are in GMT, so this value is compared directly with the UTC
                // mobile time.
                var serverTime = response.Headers.Date.Value.DateTime;

                _analyticsService.TrackEvent("TimeSync Check", GetTimeSyncProperties(mobileTime, serverTime));
            }
        }
        catch (Exception ex)
        {
            // Failures, including cancellation, are logged and not rethrown.
            _logger.LogError(ex, "Error while checking time sync");
        }
    }

    /// <summary>
    /// Equal times fall into the server branch and give "Server is ahead of the mobile client by:
    /// 00:00:00". If the mobile time is 5 s later, the result reads "Mobile client is ahead of the
    /// server by: 00:00:05".
    /// </summary>
    internal static Dictionary<string, string> GetTimeSyncProperties(DateTime mobileClientDateTime, DateTime serverDateTime)
        => new ()
           {
               {"mobile-time", mobileClientDateTime.ToString(Rfc1123DateTimeFormat)},
               {"server-time", serverDateTime.ToString(Rfc1123DateTimeFormat)},
               {"description", mobileClientDateTime > serverDateTime
                   ? $"Mobile client is ahead of the server by: {mobileClientDateTime - serverDateTime}"
                   : $"Server is ahead of the mobile client by: {serverDateTime - mobileClientDateTime}"}
           };
}
