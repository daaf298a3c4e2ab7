/*
 * Holds a REST request's validated URI, method, timeout and headers, and sends both explicit
 * disposal and finalization into one abstract Dispose(bool). Subclasses build the request in
 * CreateRequest and return the response from the cancellable RetrieveResponseAsync; the
 * parameterless overload passes a null token.
 */
using Lantedor.Mobile.Core.Http;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.RestApi
{
    internal abstract class RestApiRequestBase : IRestApiRequest, IDisposable
    {
        private RestCommandMethodType m_methodType;
        private IDictionary<String, IEnumerable<String>> m_requestHeaders;
        private Uri m_uri;
        private TimeSpan m_timeout;
        protected bool m_disposed;

        public RestCommandMethodType MethodType { get => m_methodType; private set => m_methodType = value; }

        public IDictionary<String, IEnumerable<String>> RequestHeaders { get => m_requestHeaders; private set => m_requestHeaders = value; }

        public TimeSpan Timeout { get => m_timeout; private set => m_timeout = value; }

        public Uri Uri { get => m_uri; private set => m_uri = value; }

        protected RestApiRequestBase(Uri uri, RestCommandMethodType methodType, TimeSpan timeout, IDictionary<String, IEnumerable<String>> requestHeaders)
        {

            if(uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            // Only the two extreme TimeSpan values are rejected; zero and other negative spans
            // pass this check.
            if(timeout == TimeSpan.MaxValue || timeout == TimeSpan.MinValue)
            {
                throw new ArgumentException(nameof(timeout));
            }
            if(requestHeaders == null)
            {
                throw new ArgumentNullException(nameof(requestHeaders));
            }

            Uri = uri;
            Timeout = timeout;
            MethodType = methodType;

            // The caller's dictionary reference is kept, not copied, so later changes to it show
            // through RequestHeaders.
            RequestHeaders = requestHeaders;
        }

        ~RestApiRequestBase()
        {
            // Passes false here; Dispose() passes true and then suppresses this finalizer, so it
            // does not run afterwards.
            Dispose(false);
        }

        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Task<HttpResponseInformation> RetrieveResponseAsync()
        {
            return RetrieveResponseAsync(null);
        }

        public abstract Task<HttpResponseInformation> RetrieveResponseAsync(CancellationToken? cancellationToken);

        protected abstract void CreateRequest();
    }
}
