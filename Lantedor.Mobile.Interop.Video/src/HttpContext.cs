/*
 * Declares what a streaming component needs to answer one HTTP request. IHttpContext is
 * disposable, holds the response, and can close or answer with an HTTP or REST API error;
 * IHttpResponse carries status, headers, content settings, writes and flush.
 */
using System;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Net.RestApi;
using Lantedor.Mobile.Interop.Video.HttpStreaming;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IHttpContext : IDisposable
    {
        void SetWriteHandlers(DataSendHandler dataSend, WriteExceptionHandler writeException);
        void Close();
        void SendHttpError(System.Net.HttpStatusCode statusCode);
        void SendApiError(RestApiException restApiException);

        IHttpResponse Response { get; }
    }

    public interface IHttpResponse
    {
        void Write(byte[] buffer);
        void Flush();

        bool SendChunked { get; set; }
        bool KeepAlive { get; set; }
        string ContentType { get; set; }

        int StatusCode { get; set; }
        System.Collections.Specialized.NameValueCollection Headers { get; }

        int ContentLength { get; set; }
    }
}
