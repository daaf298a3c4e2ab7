using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi.Requests;
using Lantedor.Mobile.Core.RestApi.Commands;

namespace Lantedor.Mobile.Core.RestApi
{
    /// <summary>Represent a parameterized REST API command to retrieve a <see cref="IHttpMultipartRequest"/> that can be manipulated before sending it. </summary>
    public abstract class PersistentRestApiCommand : RestApiCommandBase<IHttpMultipartRequest>
    {
        /// <summary>
        /// Initialize a REST API command.
        /// </summary>
        /// <param name="timeout">The timeout for executing the command.</param>
        /// <param name="baseUrl">The base url.</param>
        /// <param name="subUrl">The sub url.</param>
        /// <param name="defaultRequestHeaders">The default request headers.</param>
        protected PersistentRestApiCommand(TimeSpan timeout, Uri baseUrl, string subUrl, IDictionary<string, IEnumerable<string>> defaultRequestHeaders)
            : base(timeout, baseUrl, subUrl, defaultRequestHeaders)
        {
        }

        /// <summary>
        /// Executes a RestApi request asynchronously and returns the request.
        /// </summary>
        public override async Task<RestApiCommandResult<IHttpMultipartRequest>> ExecuteAsync()
        {
            // A null token means the request runs without cancellation.
            return await InternalExecuteAsync(null).ConfigureAwait(false);
        }

        public override async Task<RestApiCommandResult<IHttpMultipartRequest>> ExecuteAsync(CancellationToken cancellationToken)
        {
            return await InternalExecuteAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates an instance of an <see cref="IPersistentRestApiRequest"/> that must be used by <see cref="OnExecuteAsync"/> to build the request. 
        /// </summary>
        protected abstract IPersistentRestApiRequest CreateRequest(IDictionary<string, IEnumerable<string>> defaultHeaders);

        /// <summary>
        /// On execute.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token (optionnal).</param>
        /// <param name="restApiRequest">Request to create (non-null).</param>
        protected virtual async Task<RestApiCommandResult<IHttpMultipartRequest>> OnExecuteAsync(IPersistentRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            var multipartRequest = await restApiRequest.RetrieveRequestAsync(cancellationToken).ConfigureAwait(false);
            return new RestApiCommandResult<IHttpMultipartRequest>(multipartRequest);
        }

        /// <summary>
        /// Every failure, including reachability and request creation, becomes a failed result
        /// instead of an exception.
        /// </summary>
        async Task<RestApiCommandResult<IHttpMultipartRequest>> InternalExecuteAsync(CancellationToken? cancellationToken)
        {
            try
            {
                var networkState = GetNetworkReachablabilityState();
                // Any state other than Reachable fails fast, before a request is built.
                if (networkState != NetworkReachabilityState.Ok)
                {
                    return new RestApiCommandResult<IHttpMultipartRequest>(new NetworkReachabilityException(networkState, "Network not reachable"));
                }

                // The request is not disposed here, because the returned multipart request is
                // still in use.
                IPersistentRestApiRequest request = CreateRequest(DefaultRequestHeaders);
                return await OnExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return new RestApiCommandResult<IHttpMultipartRequest>(ex);
            }
        }
    }
}
