using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.IO;

namespace Lantedor.Mobile.Core.Android.Http
{
    /// <summary>
    /// Http client proxy implementation used to wrap the native support on Android
    /// </summary>
    public class HttpClientProxy : IHttpClientProxy
    {
        /// <summary>
        /// Keys starting with "content" are kept here and copied onto each request body, so GET and
        /// DELETE never send them. Entries build up across every RequestHeaders assignment and are
        /// never removed.
        /// </summary>
        private readonly IDictionary<string, IList<string>> m_contentHeaders = new Dictionary<string, IList<string>>();
        
        private HttpClientHandler m_httpClientHandler;
        private  HttpClient m_httpClient;
        
        private bool m_disposed;

        #region Properties

        /// <summary>
        /// Gets or set a value indicating whether to follow to redirections.
        /// </summary>
        public bool AllowAutoRedirect
        {
            get { return m_httpClientHandler.AllowAutoRedirect; }
            // HttpClientHandler rejects changes once the first request has been sent, so set this
            // before any call.
            set { m_httpClientHandler.AllowAutoRedirect = value; }
        }

        /// <summary>
        /// Gets or sets a list of headers to add to the request
        /// </summary>
        public IDictionary<string, IEnumerable<string>> RequestHeaders
        {
            get
            {
                // Returns a new dictionary built on each get. Content headers held in
                // m_contentHeaders are not included.
                return m_httpClient.DefaultRequestHeaders.ToDictionary(header => header.Key,
                    header => header.Value);
            }
            set
            {
                // Assigning adds to the existing headers rather than replacing them. Assigning the
                // same non-content name twice adds its values again.
                foreach (var header in value)
                {
                    //Content headers (e.g. media-type) need to be added in the ByteArrayContent otherwise they are not sent.
                    if (header.Key.StartsWith("content", StringComparison.OrdinalIgnoreCase))
                    {
                        // A repeated content header name gets the new values appended after the
                        // earlier ones.
                        if (m_contentHeaders.ContainsKey(header.Key))
                        {
                            foreach (var valueItem in header.Value)
                            {
                                m_contentHeaders[header.Key].Add(valueItem);
                            }    
                        }
                        else
                        {
                            // ToList copies the values so that later appends do not touch the
                            // caller's collection.
                            m_contentHeaders.Add(header.Key, header.Value.ToList());                            
                        }
                        
                    }
                    else
                        m_httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);    
                }
            }
        }

        /// <summary>
        /// Gets or sets the timeout used to wait for request to be complete
        /// </summary>
        public TimeSpan Timeout
        {
            get { return m_httpClient.Timeout; }
            // HttpClient rejects a new Timeout once a request has started. The same value also
            // drives CancelAfter in the overloads without a token.
            set { m_httpClient.Timeout = value; }
        }

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpClientProxy" /> class.
        /// </summary>
        public HttpClientProxy()
        {
            // Redirects start disabled, so 3xx responses are returned to the caller unless
            // AllowAutoRedirect is set.
            m_httpClientHandler = new HttpClientHandler() {AllowAutoRedirect = false};
            m_httpClient = new HttpClient(m_httpClientHandler);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="HttpClientProxy"/> class.
        /// </summary>
        ~HttpClientProxy()
        {
            Dispose(false);
        }

        /// <summary>
        /// Release all resources used by this instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose already released everything, so the finalizer has no work left.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release all resources used by this instance
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Managed objects are disposed only on the Dispose() path. From the finalizer they
                // may already have been collected, so they are just dropped.
                if (disposing)
                {
                    if (m_httpClientHandler != null)
                        m_httpClientHandler.Dispose();

                    if (m_httpClient != null)
                        m_httpClient.Dispose();
                }

                // After disposal both fields are null, and m_disposed makes any further Dispose
                // call do nothing.
                m_httpClientHandler = null;
                m_httpClient = null;

                m_disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Called to send a request using the HTTP delete method asynchronously.
        /// </summary>
        /// <param name="uri">The uniform resource identifier of the resource accessed using the delete method</param>
        public async Task<HttpResponseInformation> DeleteAsync(Uri uri)
        {
            try
            {
                VerifyIfValidatorPresent();

                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    cancellationTokenSource.CancelAfter(Timeout);

                    // Only WebException is translated. A timeout or cancellation surfaces as an
                    // OperationCanceledException and not as ConnectionErrorException.
                    return await ExtractResponseInformation(await m_httpClient.DeleteAsync(uri, cancellationTokenSource.Token).ConfigureAwait(false));
                }
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Called to send a request using the HTTP delete method asynchronously.
        /// </summary>
        /// <param name="uri">The uniform resource identifier of the resource accessed using the delete method</param>
        /// <param name="cancellationToken">A token to cancel the operation</param>
        public async Task<HttpResponseInformation> DeleteAsync(Uri uri, CancellationToken cancellationToken)
        {
            try
            {
                VerifyIfValidatorPresent();
                // HttpClient still applies its own Timeout here, so the caller's token can only
                // shorten the wait.
                return await ExtractResponseInformation(await m_httpClient.DeleteAsync(uri, cancellationToken).ConfigureAwait(false));
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Called by an asynchronous operation to send an HTTP GET request
        /// </summary>
        /// <param name="uri">The uniform resource identifier of the resource accessed using the get method</param>
        public async Task<HttpResponseInformation> GetAsync(Uri uri)
        {
            try
            {
                VerifyIfValidatorPresent();

                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    cancellationTokenSource.CancelAfter(Timeout);

                    return await ExtractResponseInformation(await m_httpClient.GetAsync(uri, cancellationTokenSource.Token).ConfigureAwait(false));
                }
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Called by an asynchronous operation to send an HTTP GET request
        /// </summary>
        /// <param name="uri">The uniform resource identifier of the resource accessed using the get method</param>
        /// <param name="cancellationToken">A token to cancel the operation</param>
        public async Task<HttpResponseInformation> GetAsync(Uri uri, CancellationToken cancellationToken)
        {
            try
            {
                VerifyIfValidatorPresent();
                return await ExtractResponseInformation(await m_httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false));
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Posts asynchronously
        /// </summary>
        /// <param name="uri">The Uri the request is sent to.</param>
        /// <param name="payload">The byte array used to post our request</param>
        public async Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload)
        {
            try
            {
                // ByteArrayContent throws ArgumentNullException for a null payload. Because the
                // content is built first, that happens before the validator call.
                var payloadContent = InitializeContent(payload);
                VerifyIfValidatorPresent();

                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    cancellationTokenSource.CancelAfter(Timeout);

                    return await ExtractResponseInformation(await m_httpClient.PostAsync(uri, payloadContent, cancellationTokenSource.Token).ConfigureAwait(false));
                }
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Posts asynchronously
        /// </summary>
        /// <param name="uri">The Uri the request is sent to.</param>
        /// <param name="payload">The byte array used to post our request</param>
        /// <param name="cancellationToken">A token to cancel the operation</param>
        public async Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload, CancellationToken cancellationToken)
        {
            try
            {
                var payloadContent = InitializeContent(payload);
                VerifyIfValidatorPresent();
                return await ExtractResponseInformation(await m_httpClient.PostAsync(uri, payloadContent, cancellationToken).ConfigureAwait(false));
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Puts asynchronously.
        /// </summary>
        /// <param name="uri">The Uri the request is sent to.</param>
        /// <param name="payload">The byte array used to put our request</param>
        public async Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload)
        {
            try
            {
                var payloadContent = InitializeContent(payload);
                VerifyIfValidatorPresent();

                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    cancellationTokenSource.CancelAfter(Timeout);

                    return await ExtractResponseInformation(await m_httpClient.PutAsync(uri, payloadContent, cancellationTokenSource.Token).ConfigureAwait(false));
                }
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Puts asynchronously.
        /// </summary>
        /// <param name="uri">The Uri the request is sent to.</param>
        /// <param name="payload">The byte array used to put our request</param>
        /// <param name="cancellationToken">A token to cancel the operation</param>
        public async Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload, CancellationToken cancellationToken)
        {
            try
            {
                var payloadContent = InitializeContent(payload);
                VerifyIfValidatorPresent();
                return await ExtractResponseInformation(await m_httpClient.PutAsync(uri, payloadContent, cancellationToken).ConfigureAwait(false));
            }
            catch (WebException webException)
            {
                throw GetHttpExceptionFromWebException(webException);
            }
        }

        /// <summary>
        /// Response and content headers are merged into one dictionary keyed by header name. Error
        /// statuses are returned like any other, never thrown.
        /// </summary>
        private static async Task<HttpResponseInformation> ExtractResponseInformation(HttpResponseMessage response)
        {
            var headers = new Dictionary<string, IEnumerable<string>>();
            
            foreach (var header in response.Headers)
            {
                headers.Add(header.Key, header.Value);
            }

            foreach (var header in response.Content.Headers)
            {
                headers.Add(header.Key, header.Value);
            }

            // The body is always read as a string, decoded with the charset from Content-Type when
            // one is given.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            return new HttpResponseInformation(response.StatusCode, headers, content);
        }

        /// <summary>
        /// Retrieves the generic exception (HttpException) from the given WebException
        /// </summary>
        /// <param name="webException">The WebException from which the type of exception will be retrieved</param>
        /// <returns>The generic exception (HttpException) from the given WebException</returns>
        private static HttpException GetHttpExceptionFromWebException(WebException webException)
        {
            // Mono doesn't provide a way to know the reason of a SSL exception (SSL handshake problem or an invalid certificate)
            // we need to inspect trough the inner exceptions to get this information
            
            // This case happens when the connection is rejected because of an unknown or an invalid certificate
            if (webException.InnerException is WebException)
            {
                var ioException = (webException.InnerException as WebException).InnerException as IOException;
                // The TLS exception type is matched by its full name as a string, so no reference
                // to the Mono.Security assembly is needed. Only an "Invalid certificate" message
                // maps to a certificate error. Any other TLS failure at this depth falls through
                // to ConnectionErrorException.
                if (ioException != null && ioException.InnerException != null && ioException.InnerException.GetType().ToString() == "Mono.Security.Protocol.Tls.TlsException")
                {
                    if (ioException.InnerException.Message.Contains("Invalid certificate"))
                    {
                        return new CertificateErrorException(CertificateErrorExceptionCode.InvalidOrUnknownCertificate,
                               webException.Message, webException);
                    }
                }
            }
            // This case happens when the connection is rejected because of an SSL record error (Mono.Security.Protocol.Tls.TlsException : SSL/TLS alert: 45)
            else
            {
                // Reached only when the inner exception is not itself a WebException. Any
                // TlsException directly under an IOException counts as a record error, whatever
                // its message.
                if (webException.InnerException is IOException)
                {
                    var ioException = webException.InnerException as IOException;

                    if (ioException.InnerException != null && ioException.InnerException.GetType().ToString() == "Mono.Security.Protocol.Tls.TlsException")
                    {
                        return new CertificateErrorException(CertificateErrorExceptionCode.SecureSocketLayerRecordError,
                            webException.Message, webException);
                    }
                }    
            }

            // The exception does not correspond to any case defined by the SDK, a generic connection exception is thrown
            return new ConnectionErrorException(webException.Message, webException);
        }

        private ByteArrayContent InitializeContent(byte[] payload)
        {
            var payloadContent = new ByteArrayContent(payload);
            foreach (var contentHeader in m_contentHeaders)
            {
                payloadContent.Headers.Add(contentHeader.Key, contentHeader.Value);
            }
            return payloadContent;
        }

        /// <summary>
        /// Called before every request is sent, so SslValidator.OverrideValidation runs once per
        /// call.
        /// </summary>
        private void VerifyIfValidatorPresent()
        {
            SslValidator.OverrideValidation();
        }

    }
}
