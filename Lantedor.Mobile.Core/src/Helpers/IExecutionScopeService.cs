/*
 * Disposable contract that opens a scope, with options that may be omitted, and ends the current
 * one.
 */
using System;

namespace Lantedor.Mobile.Core.Helpers
{
    public interface IExecutionScopeService : IDisposable
    {
        IExecutionScope BeginScope(ExecutionScopeOptions? executionScopeOptions = null);

        void EndScope();
    }
}
