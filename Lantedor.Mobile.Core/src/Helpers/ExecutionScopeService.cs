namespace Lantedor.Mobile.Core.Helpers;

using System;

/// <see cref="IExecutionScopeService"/>
internal sealed class ExecutionScopeService : IExecutionScopeService
{
    /// <inheritdoc/>
    public IExecutionScope BeginScope(ExecutionScopeOptions? executionScopeOptions = null)
    {
        // Only one scope is live at a time: beginning a new one disposes the previous, cancelling
        // its token and running its callback.
        lock(_cancellationLock)
        {
            _latestExecutionScope?.Dispose(); //Any ongoing scope must be cancelled if a new one is begun
            ExecutionScope executionScope =
                new(executionScopeOptions?.EndScopeToken, executionScopeOptions?.EndAfter)
                {
                    OnDisposeCallback = executionScopeOptions?.ScopeEndedCallback
                };

            if(_isDisposed)
            {
                // The options callback therefore runs immediately.
                executionScope.Dispose(); //If the service is disposed of, the execution scope must be disposed of as well, as it will not be used
                return executionScope; //The returned token is cancelled. Consumers should handle anyway
            }

            _latestExecutionScope = executionScope;

            return _latestExecutionScope;
        }
    }

    /// <inheritdoc/>
    public void EndScope()
    {
        lock(_cancellationLock)
        {
            _latestExecutionScope?.Dispose();
            _latestExecutionScope = null;
        }
    }

    #region IDisposable Members

    public void Dispose() => Dispose(true);

    /// <summary>
    /// Idempotent; once disposed, BeginScope keeps returning scopes that have already ended.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if(!_isDisposed)
        {
            _isDisposed = true;

            if(disposing)
            {
                EndScope();
            }
        }
    }

    #endregion

    private readonly object _cancellationLock = new();
    private bool _isDisposed;
    private IExecutionScope? _latestExecutionScope;
}
