/*
 * Contract for one HTTP connection: it starts an asynchronous request read given an
 * IHttpRequestStateDispatcher and writes responses through the inherited IHttpResponseWriter
 * members. It also exposes endpoints, byte counters, timing and disposal state.
 */
using System;
using System.Net;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    public interface IHttpConnection : IHttpResponseWriter
    {
        void AsyncReadRequest(IHttpRequestStateDispatcher stateDispatcher);
        Boolean Connected { get; }
        Boolean UsingSsl { get; }
        String Id { get; set; }
        Boolean WaitingForRequestBytes { get; }
        DateTime LastReadTime { get; }
        IPEndPoint ServerEndPoint { get; }
        IPEndPoint ClientEndPoint { get; }
        Boolean IsLocal { get; }
        Int64 BytesReceived { get; }
        Int64 BytesSent { get; }
        Boolean Disposed { get; }
        void Dispose();
    }
}
