/*
 * Performs streaming HTTP GET requests through Java's HttpURLConnection. Each GetAsync builds a
 * new connection with InitRequest, which applies the timeouts and headers, sets GET with
 * keep-alive, then runs GetResponse on a thread-pool task. GetResponse first hooks cancellation to
 * the connection, then connects, reads the status code, picks the error or normal body stream,
 * copies the headers and returns them unread with the stream. On cancellation, a separate task
 * closes the input stream and disconnects, logging failures instead of throwing. POST is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using Java.Net;
using Java.IO;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.Android.Http
{
    /// <summary>
    /// Http Proxy to perform http streaming requests using Java.
    /// </summary>
    public class NativeHttpStreamingClientProxy : IHttpStreamingClientProxy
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
            var httpUrlConnection = InitRequest(uri);

            httpUrlConnection.RequestMethod = "GET";
            httpUrlConnection.SetRequestProperty("Connection", "Keep-Alive");

            // The caller gets no way to cancel, so the cancellation registered in GetResponse
            // never fires.
            return await Task.Run(() => GetResponse(new CancellationToken(), httpUrlConnection));
        }

        /// <inheritdoc />
        public async Task<HttpResponseInformation> GetAsync(Uri uri, CancellationToken cancellationToken)
        {
            // InitRequest runs on the caller's thread, but it only opens the connection object;
            // the network connect happens later in GetResponse on the pool thread.
            HttpURLConnection httpUrlConnection = InitRequest(uri);

            httpUrlConnection.RequestMethod = "GET";
            httpUrlConnection.SetRequestProperty("Connection", "Keep-Alive");

            return await Task.Run(() => GetResponse(cancellationToken, httpUrlConnection));
        }

        /// <inheritdoc/>
        public bool IsClosedError(Exception ex)
        {
            // Only a Java EOFException counts as a closed connection; any other exception,
            // including one that wraps an EOFException, gives false.
            return ex is EOFException;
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
        /// Trigers the listener for the cancellation of the request.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token containing the cancellation handler data.</param>
        /// <param name="httpUrlConnection">The http get response json request.</param>
        private HttpResponseInformation GetResponse(CancellationToken cancellationToken, HttpURLConnection httpUrlConnection)
        {
            // Registering before Connect lets a cancellation during connect or while the caller
            // reads the returned stream tear the connection down. If the token is already
            // cancelled, Register runs the callback at once.
            StartCancellationTask(cancellationToken, httpUrlConnection);

            httpUrlConnection.Connect();

            HttpStatus responseCode = 0;
            // The retry in the catch is not guarded, so an IOException on the second read
            // propagates out of the task to the awaiting caller.
            try
            {
                responseCode = httpUrlConnection.ResponseCode;
            }
            catch (IOException)
            {
                // When the system curently has downloaded content left in its buffer, 
                // it will not throw an exception. Calling again the ResponseCode 
                // will throw an expception.
                responseCode = httpUrlConnection.ResponseCode;
            }

            // Java's input stream throws for error statuses, so for example a 404 reads the error
            // body from ErrorStream, while 200 or 399 read InputStream.
            var responseStream = (int)responseCode >= 400 ? httpUrlConnection.ErrorStream : httpUrlConnection.InputStream;

            var httpStatus = responseCode.ConvertToHttpStatusCode();

            var headers = new Dictionary<string, IEnumerable<string>>();

            if (httpUrlConnection.HeaderFields != null)
            {
                foreach (var key in httpUrlConnection.HeaderFields.Keys)
                {
                    // Java's header map stores the status line under a null key; skipping it keeps
                    // Dictionary.Add from throwing on a null key.
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Java groups repeated headers under one name, so each name is added once
                        // with all of its values.
                        headers.Add(key, httpUrlConnection.HeaderFields[key]);
                    }
                }
            }
            return new HttpResponseInformation(httpStatus, headers, responseStream);
        }

        private void HandleCancellation(CancellationToken cancellationToken, HttpURLConnection httpUrlConnection)
        {
            // Runs once the token is cancelled; its source may already be disposed by then.
            if (cancellationToken.IsCancellationRequested)
            {
                if (httpUrlConnection != null)
                {
                    try
                    {
                        httpUrlConnection.InputStream.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceWarning("Failed to close the http url connection input stream: {0}", ex);
                    }

                    // This is separate from the stream close above, so a failure closing the
                    // stream still lets the disconnect run.
                    try
                    {
                        httpUrlConnection.Disconnect();
                        httpUrlConnection.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceWarning("Failed to disconnect the http url connection: {0}", ex);
                    }
                }
            }
        }

        private HttpURLConnection InitRequest(Uri uri)
        {
            var url = new URL(uri.ToString());
            var httpUrlConnection = (HttpURLConnection)url.OpenConnection();

            // A Timeout of 30 seconds with no ReadWriteTimeout gives ConnectTimeout 30000 and
            // ReadTimeout 10000. A zero Timeout sets ConnectTimeout 0, which Java treats as no
            // limit. A span too large for an int makes Convert.ToInt32 throw.
            if (Timeout != TimeSpan.MinValue)
            {
                httpUrlConnection.ConnectTimeout = Convert.ToInt32(Timeout.TotalMilliseconds);
                // The read timeout is ReadWriteTimeout when set, else 10 seconds, whenever a
                // connect timeout is given.
                httpUrlConnection.ReadTimeout = Convert.ToInt32((ReadWriteTimeout > TimeSpan.Zero ? ReadWriteTimeout : TimeSpan.FromSeconds(10)).TotalMilliseconds);
            }
            else
            {
                // When Timeout is MinValue, it is replaced with the connection's default, so later
                // reads report the effective connect timeout.
                Timeout = new TimeSpan(0, 0, 0, 0, httpUrlConnection.ConnectTimeout);
            }

            // RequestHeaders must be set before any GetAsync call. Only the first value of each
            // header is sent, and a header with no values makes First throw.
            foreach (var requestHeader in RequestHeaders)
            {
                httpUrlConnection.SetRequestProperty(requestHeader.Key, requestHeader.Value.First());
            }

            return httpUrlConnection;
        }

        /// <summary>
        /// The registration is never disposed. The callback only starts a task, so faults are
        /// logged through the OnlyOnFaulted continuation and never reach the code that cancelled
        /// the token.
        /// </summary>
        private void StartCancellationTask(CancellationToken cancellationToken, HttpURLConnection httpUrlConnection)
        {
            // Starting the cancellation task
            cancellationToken.Register(() => Task.Factory.StartNew(() => HandleCancellation(cancellationToken, httpUrlConnection)).ContinueWith(
                t => Logger.TraceDebug(t.Exception.ToString()), TaskContinuationOptions.OnlyOnFaulted));
        }
    }
}
