using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Net;
using Lantedor.Mobile.Core.Http;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Android.Http
{
    /// <summary>
    /// Http Proxy to perform http streaming requests.
    /// </summary>
    public class HttpStreamingClientProxy : IHttpStreamingClientProxy
    {
        #region IHttpStreamingClientProxy Members

        /// <inheritdoc />
        public TimeSpan ReadWriteTimeout { get; set; }

        /// <inheritdoc />
        public IDictionary<string, IEnumerable<string>> RequestHeaders { get; set; }

        /// <inheritdoc />
        public TimeSpan Timeout { get; set; }

        /// <inheritdoc />
        public async Task<HttpResponseInformation> GetAsync(Uri uri) 
        {
            InitRequest(uri);

            m_httpWebRequest.Method = "GET";
            m_httpWebRequest.KeepAlive = true;
            
            // Without a token the request is awaited through FromAsync and cannot be aborted from
            // outside.
            return await Task.Factory.FromAsync(m_httpWebRequest.BeginGetResponse(null, null), ExtractResponseInformation);
        }

        /// <inheritdoc />
        public async Task<HttpResponseInformation> GetAsync(Uri uri, CancellationToken cancellationToken)
        {
            InitRequest(uri);

            m_httpWebRequest.Method = "GET";
            m_httpWebRequest.KeepAlive = true;
            
            // Task.Run keeps the blocking wait in GetResponse off the calling thread.
            return await Task.Run(() => GetResponse(cancellationToken));
        }

        /// <inheritdoc />
        public bool IsClosedError(Exception ex)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<IHttpMultipartRequest> PostAsync(Uri uri)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<IHttpMultipartRequest> PostAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Handles a request cancellation.
        /// </summary>
        /// <param name="request">The http get response json request.</param>
        /// <param name="getResponseResult">The result of the GetResponse.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private static void HandleCancellation(HttpWebRequest request, IAsyncResult getResponseResult, CancellationToken cancellationToken)
        {
            // Waiting if cancelled
            using (var handler = getResponseResult.AsyncWaitHandle)
            {
                // Returns when the response completes or the token is cancelled, whichever comes
                // first.
                WaitHandle.WaitAny(new[] { handler, cancellationToken.WaitHandle });
            }
            
            if (cancellationToken.IsCancellationRequested)
            {
                // Abort makes the pending BeginGetResponse complete with an error instead of
                // hanging.
                request.Abort();
                // Throw a cancellation exception to terminate the task asynchronously.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Extract http response information from the async web response.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result.</param>
        /// <returns></returns>
        private HttpResponseInformation ExtractResponseInformation(IAsyncResult asyncResult)
        {
            // The request field is shared, so a second GetAsync on this instance before this call
            // ends would replace the request being ended here.
            HttpWebResponse webResponse;
            try
            {
                webResponse = m_httpWebRequest.EndGetResponse(asyncResult) as HttpWebResponse;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                // An error status comes back with its body instead of as an exception.
                webResponse = errorResponse;
            }

            Dictionary<string, IEnumerable<string>> headers = new Dictionary<string, IEnumerable<string>>();
            foreach (var key in webResponse.Headers.AllKeys)
            {
                // The managed header collection already joins repeated values, so each key maps to
                // a one-item collection.
                headers.Add(key, new Collection<string>() { webResponse.Headers[key] });
            }
            return new HttpResponseInformation(webResponse.StatusCode, headers, webResponse.GetResponseStream());
        }

        /// <summary>
        /// Triggers the listener for the cancellation of the request.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token containing the cancellation handler data.</param>
        /// <returns>A task to perform the http request.</returns>
        private HttpResponseInformation GetResponse(CancellationToken cancellationToken)
        {  
            var getResponseAsyncResult = m_httpWebRequest.BeginGetResponse(null, null);

            HandleCancellation(m_httpWebRequest, getResponseAsyncResult, cancellationToken);

            // EndGetResponse blocks until the response arrives; after a cancel this point is never
            // reached.
            return ExtractResponseInformation(getResponseAsyncResult);
        }

        private void InitRequest(Uri uri)
        {
            m_httpWebRequest = WebRequest.Create(uri) as HttpWebRequest;

            if (Timeout != TimeSpan.MinValue && Timeout != TimeSpan.Zero)
            {
                // HttpWebRequest.Timeout is in milliseconds; a TimeSpan above int.MaxValue
                // milliseconds makes Convert throw OverflowException.
                m_httpWebRequest.Timeout = Convert.ToInt32(Timeout.TotalMilliseconds);
            }
            else
            {
                Timeout = new TimeSpan(0, 0, 0, 0, m_httpWebRequest.Timeout);
            }

            foreach (var requestHeader in RequestHeaders)
            {
                // Accept is a restricted header and cannot be set through the Headers collection.
                if (requestHeader.Key == "Accept")
                {
                    m_httpWebRequest.Accept = requestHeader.Value.First();
                }
                else
                {
                    m_httpWebRequest.Headers[requestHeader.Key] = requestHeader.Value.First();
                }
            }
        }

        /// <summary>
        /// The http web request.
        /// </summary>
        private HttpWebRequest m_httpWebRequest;
    }
}
