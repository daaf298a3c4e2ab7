/*
 * Contract for a disposable scope that exposes a cancellation token and a flag telling whether the
 * scope has ended.
 */
using System;
using System.Threading;

namespace Lantedor.Mobile.Core.Helpers
{
    public interface IExecutionScope : IDisposable
    {
        CancellationToken CancellationToken { get; }

        bool HasEnded { get; }
    }
}
