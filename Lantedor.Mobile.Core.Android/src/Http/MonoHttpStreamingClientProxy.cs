/*
 * Performs streaming HTTP GETs with System.Net.Http. Every call builds a new HttpClient that does
 * not follow redirects and carries RequestHeaders, then sends the request and returns as soon as
 * the response headers arrive. The status, the merged response and content headers and the
 * still-open body stream are packed into HttpResponseInformation.
 */
using Lantedor.Mobile.Core.Http;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using E = System.Linq.Enumerable;
using G = System.Collections.Generic;

namespace Lantedor.Mobile.Core.Android.Http
{
    public class MonoHttpStreamingClientProxy : IHttpStreamingClientProxy
    {
        public TimeSpan ReadWriteTimeout { get; set; }
        public G.IDictionary<string, G.IEnumerable<string>> RequestHeaders { get; set; }
        public TimeSpan Timeout { get; set; }

        public async Task<HttpResponseInformation> GetAsync( Uri uri )
        {
            using ( var cts = new CancellationTokenSource() )
            {
                // This token is the only timeout set here: left at its default of zero,
                // CancelAfter cancels at once, and a negative value other than minus one
                // millisecond throws.
                cts.CancelAfter( Timeout );
                return await ExtractResponseInformation( await InitHttpClient().GetAsync(
                    uri,
                    HttpCompletionOption.ResponseHeadersRead,
                    cts.Token )
                    .ConfigureAwait( false ) );
            }
        }

        public async Task<HttpResponseInformation> GetAsync( Uri uri, CancellationToken cancellationToken )
        {
            return await ExtractResponseInformation( await InitHttpClient().GetAsync(
                    uri,
                    HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken )
                    .ConfigureAwait( false ) );
        }

        private static async Task<HttpResponseInformation> ExtractResponseInformation( HttpResponseMessage response )
        {
            var dict = new Dictionary<string, G.IEnumerable<string>>();
            foreach ( var kv in response.Headers )
            {
                // Add throws if a header name appears in both the response and the content
                // collections.
                dict.Add( kv.Key, kv.Value );
            }
            foreach ( var kv in response.Content.Headers )
            {
                dict.Add( kv.Key, kv.Value );
            }

            // The body is handed on unread, as a stream.
            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait( false );
            return new HttpResponseInformation( response.StatusCode, dict, stream );
        }

        private HttpClient InitHttpClient()
        {
            var client = new HttpClient( new HttpClientHandler()
            {
                AllowAutoRedirect = false
            } );

            // RequestHeaders must be set before GetAsync, because a null dictionary throws here.
            foreach ( var kv in RequestHeaders )
            {
                // Headers starting with "content" belong to HttpContent and would be rejected by
                // DefaultRequestHeaders; a GET has no content, so they are dropped.
                if ( !kv.Key.StartsWith( "content", StringComparison.OrdinalIgnoreCase ) )
                {
                    client.DefaultRequestHeaders.Add( kv.Key, kv.Value );
                }
            }

            return client;
        }
    }
}
