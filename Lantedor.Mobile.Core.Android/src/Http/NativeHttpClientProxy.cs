/*
 * Sends DELETE, GET, POST and PUT requests through Android's HttpURLConnection and returns the
 * status, the headers and a UTF-8 string body as HttpResponseInformation. Each public method first
 * makes sure the process-wide SSL override is installed, then hands HttpClientRetryHelper a
 * factory that runs one attempt on a thread-pool task. In each attempt, InitRequest opens and
 * configures a fresh connection, GetResponse connects, writes any payload, maps failures to the
 * library's exceptions and reads the response, and the connection is then disconnected.
 * RequestHeaders and Timeout are shared state read on every attempt, and InitRequest may write
 * Timeout.
 */
using Javax.Net.Ssl;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using G = System.Collections.Generic;
using Lantedor.Mobile.Core.Http;
using Java.Net;
using System.IO;
using E = System.Linq.Enumerable;
using System.Net.Http.Headers;
using System.Linq;
using System.Net;
using Lantedor.Mobile.Core.Helpers;
using Android.Runtime;

namespace Lantedor.Mobile.Core.Android.Http
{
    public class NativeHttpClientProxy : IHttpClientProxy
    {
        /// <summary>
        /// Passed to the retry helper by every public method, together with the three-second pause
        /// below.
        /// </summary>
        private const int MaxRetryAttempts = 3;
        private readonly TimeSpan m_pauseBetweenFailures = TimeSpan.FromSeconds( 3 );

        /// <summary>
        /// Must be non-null before any request, because InitRequest enumerates it and GetResponse
        /// looks up Channel-Id in it. Each header needs at least one value, as only the first value
        /// is sent.
        /// </summary>
        public G.IDictionary<string, G.IEnumerable<string>> RequestHeaders { get; set; }
        /// <summary>
        /// TimeSpan.MinValue means unset, and InitRequest then replaces it with the connection's
        /// own connect timeout; any other value becomes the connect timeout in milliseconds.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// There is nothing to release, because each request opens and disconnects its own
        /// connection.
        /// </summary>
        public void Dispose()
        {
        }

        public async Task<HttpResponseInformation> DeleteAsync( Uri uri )
        {
            // Kept only for exception messages and the retry helper; a URI whose ToString throws,
            // such as null, leaves it null instead of failing here.
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            // Runs before the first connection so that the custom trust manager and hostname
            // verifier are already the HttpsURLConnection defaults.
            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, debugUri, () =>
            {
                // The blocking Java calls run on a thread-pool thread, so the caller's thread is
                // not held during connect and read.
                return Task.Run( () =>
                {
                    // InitRequest is inside the factory, so every retry attempt gets a new
                    // connection instead of reusing a failed one.
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "DELETE";
                            return GetResponse( default(CancellationToken), httpUrlConnection, "DELETE", debugUri );
                        }
                        finally
                        {
                            // Disconnect runs even when GetResponse throws, so a failed attempt
                            // does not keep its connection open before the next retry.
                            httpUrlConnection.Disconnect();
                        }
                    }
                } );
            } );
        }

        public async Task<HttpResponseInformation> DeleteAsync( Uri uri, CancellationToken cancellationToken )
        {
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, debugUri, () =>
                Task.Run( () =>
                {
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "DELETE";
                            // This call gets no token, so cancellation reaches the work only
                            // through Task.Run, the retry helper and WithCancellation.
                            return GetResponse( default(CancellationToken), httpUrlConnection, "DELETE", debugUri );
                        }
                        finally
                        {
                            httpUrlConnection.Disconnect();
                        }
                    }
                }, cancellationToken ), cancellationToken
            ).WithCancellation( cancellationToken );
        }

        public async Task<HttpResponseInformation> GetAsync( Uri uri )
        {
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, debugUri, () =>
            {
                return Task.Run( () =>
                {
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "GET";
                            return GetResponse( default(CancellationToken), httpUrlConnection, "GET", debugUri );
                        }
                        finally
                        {
                            httpUrlConnection.Disconnect();
                        }
                    }
                } );
            } );
        }

        public async Task<HttpResponseInformation> GetAsync( Uri uri, CancellationToken cancellationToken )
        {
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, debugUri, () =>
                Task.Run( () =>
                {
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "GET";
                            return GetResponse( default(CancellationToken), httpUrlConnection, "GET", debugUri );
                        }
                        finally
                        {
                            httpUrlConnection.Disconnect();
                        }
                    }
                }, cancellationToken ), cancellationToken
            ).WithCancellation( cancellationToken );
        }

        public async Task<HttpResponseInformation> PostAsync( Uri uri, byte[] payload )
        {
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, debugUri, () =>
            {
                return Task.Run( () =>
                {
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "POST";
                            // The payload makes GetResponse switch the connection to output mode
                            // and send the bytes after connecting.
                            return GetResponse( default(CancellationToken), httpUrlConnection, "POST", debugUri, payload );
                        }
                        finally
                        {
                            httpUrlConnection.Disconnect();
                        }
                    }
                } );
            } );
        }

        public async Task<HttpResponseInformation> PostAsync( Uri uri, byte[] payload, CancellationToken cancellationToken )
        {
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, uri.ToString(), () =>
                Task.Run( () =>
                {
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "POST";
                            // Unlike the GET and DELETE overloads, this one passes the token
                            // through, so GetResponse can stop after connecting or after writing
                            // the body.
                            return GetResponse( cancellationToken, httpUrlConnection, "POST", debugUri, payload );
                        }
                        finally
                        {
                            httpUrlConnection.Disconnect();
                        }
                    }
                }, cancellationToken ), cancellationToken
            ).WithCancellation( cancellationToken );
        }



        public async Task<HttpResponseInformation> PutAsync( Uri uri, byte[] payload )
        {
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, debugUri, () =>
            {
                return Task.Run( () =>
                {
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "PUT";
                            return GetResponse( default(CancellationToken), httpUrlConnection, "PUT", debugUri, payload );
                        }
                        finally
                        {
                            httpUrlConnection.Disconnect();
                        }
                    }
                } );
            } );
        }

        public async Task<HttpResponseInformation> PutAsync( Uri uri, byte[] payload, CancellationToken cancellationToken )
        {
            string debugUri = null;
            try
            {
                debugUri = uri.ToString();
            }
            catch { }

            VerifyIfValidatorPresent();

            return await HttpClientRetryHelper.RetryOnExceptionAsync( MaxRetryAttempts, m_pauseBetweenFailures, debugUri, () =>
                Task.Run( () =>
                {
                    using ( var httpUrlConnection = InitRequest( uri ) )
                    {
                        try
                        {
                            httpUrlConnection.RequestMethod = "PUT";
                            return GetResponse( cancellationToken, httpUrlConnection, "PUT", debugUri, payload );
                        }
                        finally
                        {
                            httpUrlConnection.Disconnect();
                        }
                    }
                }, cancellationToken ), cancellationToken
            ).WithCancellation( cancellationToken );
        }

        private string BuildExceptionMessage( string httpVerb, string uri, Exception ex )
        {
            if ( string.IsNullOrEmpty( httpVerb ) || string.IsNullOrEmpty( uri ) )
            {
                return ex.Message;
            }
            else
            {
                return $"{ex.Message} ({httpVerb} {uri})";
            }
        }

        /// <summary>
        /// Performs one attempt on a connection prepared by InitRequest, with its method already
        /// set. Failures while connecting become CertificateErrorException or
        /// ConnectionErrorException. A non-success status is not an error: its body is read from
        /// the error stream instead.
        /// </summary>
        private HttpResponseInformation GetResponse( CancellationToken cancellationToken, HttpURLConnection httpUrlConnection, string debugHttpVerb, string debugUri, byte[] payload = null )
        {
            if ( payload != null )
            {
                // Output mode and the fixed length must be set before Connect; the fixed length
                // sends the body with a known Content-Length instead of buffering it first.
                httpUrlConnection.DoOutput = true;
                httpUrlConnection.SetFixedLengthStreamingMode( payload.Length );
            }

            try
            {
                httpUrlConnection.Connect();
            }
            catch ( Javax.Net.Ssl.SSLHandshakeException e )
            {
                // SSLHandshakeException and ConnectException both derive from java.io.IOException,
                // so they are caught before the general IOException clause. A handshake whose
                // cause is a certificate failure is reported as an unverified certificate.
                if ( e.Cause is Java.Security.Cert.CertificateException )
                {
                    throw new CertificateErrorException( CertificateErrorExceptionCode.CertificateNotVerified, BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                }
                else
                {
                    throw new ConnectionErrorException( BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                }
            }
            catch ( ConnectException e )
            {
                throw new ConnectionErrorException( BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
            }
            catch ( Java.IO.IOException e )
            {
                // Hostname verification failures are recognised only by the words in the message:
                // "Hostname example.org not verified" becomes a certificate error, and any other
                // I/O failure becomes a connection error.
                if ( e.Message.Contains( "Hostname" ) && e.Message.Contains( "not verified" ) )
                {
                    throw new CertificateErrorException( CertificateErrorExceptionCode.CertificateNotVerified, BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                }
                else
                {
                    throw new ConnectionErrorException( BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                }
            }
            catch ( Exception ex )
            {
                // Java exceptions may arrive wrapped in another exception, so the same three cases
                // are checked again on InnerException.
                if ( ex.InnerException is Javax.Net.Ssl.SSLHandshakeException )
                {
                    var e = ex.InnerException as Javax.Net.Ssl.SSLHandshakeException;
                    if ( e.Cause is Java.Security.Cert.CertificateException )
                    {
                        throw new CertificateErrorException( CertificateErrorExceptionCode.CertificateNotVerified, BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                    }
                    else
                    {
                        throw new ConnectionErrorException( BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                    }
                }
                else if ( ex.InnerException is Java.IO.IOException )
                {
                    var e = ex.InnerException as Java.IO.IOException;
                    // This branch requires the longer phrase "was not verified", so a message
                    // containing only "not verified" falls through to a connection error.
                    if ( e.Message.Contains( "Hostname" ) && e.Message.Contains( "was not verified" ) )
                    {
                        throw new CertificateErrorException( CertificateErrorExceptionCode.CertificateNotVerified, BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                    }
                    else
                    {
                        throw new ConnectionErrorException( BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                    }
                }
                else if ( ex.InnerException is ConnectException )
                {
                    var e = ex.InnerException as ConnectException;
                    throw new ConnectionErrorException( BuildExceptionMessage( debugHttpVerb, debugUri, e ), e );
                }

                // Any other failure propagates unchanged, with its original stack.
                throw;
            }

            // The token is polled only at these points; a connect or read already in progress is
            // not interrupted by it.
            if ( cancellationToken.IsCancellationRequested )
                cancellationToken.ThrowIfCancellationRequested();

            if ( payload != null )
            {
                // The whole payload is written before the status is requested, which is what sends
                // the request body.
                using ( Stream stream = httpUrlConnection.OutputStream )
                {
                    stream.Write( payload, 0, payload.Length );
                    stream.Close();
                }

                if ( cancellationToken.IsCancellationRequested )
                    cancellationToken.ThrowIfCancellationRequested();
            }

            HttpStatus httpStatus;
            try
            {
                // Reading the status can throw an IOException; the read is repeated once, and an
                // exception from the second read propagates.
                httpStatus = httpUrlConnection.ResponseCode;
            }
            catch ( Java.IO.IOException )
            {
                httpStatus = httpUrlConnection.ResponseCode;
            }

            var statusCode = httpStatus.ConvertToHttpStatusCode();

            var headers = new Dictionary<string, G.IEnumerable<string>>();
            if ( httpUrlConnection.HeaderFields != null )
            {
                foreach ( var key in httpUrlConnection.HeaderFields.Keys )
                {
                    // Java's header map stores the status line under a null key; that entry is
                    // skipped so only real header names are kept.
                    if ( !string.IsNullOrEmpty( key ) )
                    {
                        headers.Add( key, httpUrlConnection.HeaderFields[key] );
                    }
                }
            }

            string responseBody = string.Empty;
            // A 204 response has no body, so no stream is opened and the body stays empty.
            if ( statusCode != System.Net.HttpStatusCode.NoContent )
            {
                // Success bodies come from InputStream; for error statuses HttpURLConnection
                // exposes the body through ErrorStream instead.
                if ( statusCode.IsSuccess() )
                {
                    using ( Stream stream = httpUrlConnection.InputStream )
                    {
                        if ( stream.CanRead )
                        {
                            using ( StreamReader sr = new StreamReader( stream, Encoding.UTF8 ) )
                            {
                                responseBody = sr.ReadToEnd();
                                sr.Close();
                            }
                        }

                        stream.Close();
                    }
                }
                else
                {
                    // Any failure while reading the error body, including a missing error stream,
                    // leaves the body empty so the status is still returned.
                    try
                    {
                        using ( Stream stream = httpUrlConnection.ErrorStream )
                        {
                            if ( stream.CanRead )
                            {
                                using ( StreamReader sr = new StreamReader( stream, Encoding.UTF8 ) )
                                {
                                    responseBody = sr.ReadToEnd();
                                    sr.Close();
                                }
                            }

                            stream.Close();
                        }
                    }
                    catch
                    {
                        responseBody = string.Empty;
                    }
                }
            }

            // ChannelId echoes the first value of the request's Channel-Id header, or an empty
            // string when that header was not sent.
            return new HttpResponseInformation( statusCode, headers, responseBody ){ ChannelId = RequestHeaders.ContainsKey( "Channel-Id" ) ? E.First( RequestHeaders[ "Channel-Id" ] ) : "" };
        }

        private HttpURLConnection InitRequest( Uri uri )
        {
            // JavaCast is needed because OpenConnection returns the base URLConnection type; for
            // an https URI the object is an HttpsURLConnection and uses the defaults set by
            // SslValidator.
            var httpUrlConnection = new Java.Net.URL( uri.ToString() ).OpenConnection().JavaCast<HttpURLConnection>();
            // Redirects are not followed, so a 3xx status and its Location header reach the
            // caller.
            httpUrlConnection.InstanceFollowRedirects = false;
            // The first request made with an unset Timeout writes the connection's default back
            // into the property, so later requests take this branch with that value.
            if ( Timeout != TimeSpan.MinValue )
            {
                // For example, 30 seconds becomes 30000 ms. Only the connect timeout is set, and a
                // span beyond Int32 milliseconds throws OverflowException.
                httpUrlConnection.ConnectTimeout = Convert.ToInt32( Timeout.TotalMilliseconds );
            }
            else
            {
                // Timeout is not defined, get the timeout used by the HttpURLConnection class by default.
                Timeout = new TimeSpan( 0, 0, 0, 0, httpUrlConnection.ConnectTimeout );
            }

            foreach ( var kv in RequestHeaders )
            {
                // Only the first value of each header is sent, and an empty value list throws
                // InvalidOperationException.
                httpUrlConnection.SetRequestProperty( kv.Key, E.First( kv.Value ) );
            }

            return httpUrlConnection;
        }

        private void VerifyIfValidatorPresent()
        {
            // The override is installed only once per process; later calls return at once.
            SslValidator.OverrideValidation();
        }
    }
}
