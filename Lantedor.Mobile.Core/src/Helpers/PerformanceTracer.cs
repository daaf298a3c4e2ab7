/*
 * Measures and logs how long a block of code takes. Construction records the calling member's name
 * and whether the current thread is a background thread, then starts a stopwatch. The first
 * Dispose logs the elapsed milliseconds, so a using block around the work reports its duration.
 */
namespace Lantedor.Mobile.Core.Helpers;

using Lantedor.Mobile.Core.Container;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Extensions.Logging;

public sealed class PerformanceTracer : IDisposable
{
    public PerformanceTracer([CallerMemberName] string callerName = "")
    {
        _isBackgroundThread = Thread.CurrentThread.IsBackground;
        _callerName = callerName;
        _stopwatch = new Stopwatch();
        _stopwatch.Start();
    }

    #region IDisposable Members

    public void Dispose()
    {
        // Repeated Dispose calls log nothing more.
        if(_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _stopwatch?.Stop();
        long? elapsedTimeMs = _stopwatch?.ElapsedMilliseconds;
        // The logger is resolved at disposal, not at construction.
        ILogger<PerformanceTracer> logger = InstanceResolver.Resolve<ILogger<PerformanceTracer>>();
        logger.LogInformation("{callerName} took {elapsedTime} MS to run. Done in background : {executedInBackground}", _callerName, elapsedTimeMs, _isBackgroundThread);
        _stopwatch?.Reset();
        _stopwatch = null;
        _callerName = null;
        GC.SuppressFinalize(this);
    }

    #endregion
    private Stopwatch? _stopwatch;
    private string? _callerName;
    private bool _isBackgroundThread;
    private bool _isDisposed;
}
