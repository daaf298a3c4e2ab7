/*
 * Internal command that builds its full URI and executes, yielding a typed result for reference
 * type T, with optional cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.RestApi.Commands
{
    internal interface IRestApiCommand<T>
        where T : class
    {
        Uri GetFullUri();
        Task<RestApiCommandResult<T>> ExecuteAsync();
        Task<RestApiCommandResult<T>> ExecuteAsync(CancellationToken cancellationToken);
    }
}
