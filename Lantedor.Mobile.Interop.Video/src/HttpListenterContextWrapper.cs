/*
 * Adapts an HttpListenerContext to IHttpContext: the response is wrapped once in an
 * HttpResponseWrapper, write handlers are forwarded to that wrapper, error replies go to extension
 * methods on the context, and Dispose and Close end the exchange the same way.
 */
using System.Net;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Net.RestApi;

namespace Lantedor.Mobile.Interop.Video
{
    class HttpListenterContextWrapper : IHttpContext
    {
        readonly HttpListenerContext m_context;
        readonly HttpResponseWrapper m_response;

        public IHttpResponse Response
        {
            get { return m_response; }
        }

        public HttpListenterContextWrapper(HttpListenerContext context)
        {
            m_context = context;
            m_response = new HttpResponseWrapper(context.Response);
        }

        /// <summary>
        /// Closing the response output stream completes the response for the client; Close does
        /// exactly the same.
        /// </summary>
        public void Dispose()
        {
            m_context.Response.OutputStream.Close();
        }

        public void Close()
        {
            m_context.Response.OutputStream.Close();
        }

        public void SendApiError(Net.RestApi.RestApiException restApiException)
        {
            m_context.SendApiError(restApiException);
        }

        public void SendHttpError(HttpStatusCode statusCode)
        {
            m_context.SendHttpError(statusCode);
        }

        public void SetWriteHandlers(HttpStreaming.DataSendHandler dataSend, HttpStreaming.WriteExceptionHandler writeException)
        {
            m_response.SetBeginWriteHandlers(dataSend, writeException);
        }
    }
}
