namespace Lantedor.Mobile.Core.Helpers;

using System;
using System.Threading;

/// <see cref="ExecutionScopeOptions"/>
public record struct ExecutionScopeOptions
{
    /// <inheritdoc/>
    public CancellationToken? EndScopeToken { get; init; }

    /// <inheritdoc/>
    public Action? ScopeEndedCallback { get; init; }

    /// <inheritdoc/>
    public TimeSpan? EndAfter { get; init; }
}
