/*
 * Wraps a cancellation token source whose token ends the scope when a linked outer token cancels,
 * when the optional timeout elapses, or when the scope is disposed. Disposal runs the end callback
 * under a lock, then cancels and releases the source.
 */
namespace Lantedor.Mobile.Core.Helpers;

using System;
using System.Threading;

/// <see cref="IExecutionScope"/>
internal sealed class ExecutionScope : IExecutionScope
{
    internal Action? OnDisposeCallback { get; set; }

    /// <inheritdoc/>
    public CancellationToken CancellationToken { get; }

    /// <inheritdoc/>
    public bool HasEnded => CancellationToken.IsCancellationRequested;

    public ExecutionScope(CancellationToken? tokenToLinkWith = null, TimeSpan? timeout = null)
    {
        if(tokenToLinkWith.HasValue)
        {
            // The linked source cancels when the outer token does, while cancelling this scope
            // leaves the outer token untouched.
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(tokenToLinkWith.Value);
        }

        else
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        if(timeout.HasValue)
        {
            _cancellationTokenSource.CancelAfter(timeout.Value);
        }

        CancellationToken = _cancellationTokenSource.Token;

    }

    #region IDisposable Members

    public void Dispose()
    {
        lock(this)
        {
            OnDisposeCallback?.Invoke();
            OnDisposeCallback = null;
            // Cancelling before disposing makes HasEnded true for anyone still holding the scope.
            // Later Dispose calls find the source and callback null and do nothing.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    #endregion

    private CancellationTokenSource? _cancellationTokenSource;
}
