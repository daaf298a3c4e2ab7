/*
 * Wraps an HttpListenerResponse behind IHttpResponse, passing header, status and transfer
 * properties straight through. Write sends bytes synchronously; BeginWrite starts an asynchronous
 * write whose completion, in AsyncEndWrite, calls the data-sent handler or, on failure, the
 * exception handler. Handlers are set through SetBeginWriteHandlers and read afresh at each
 * completion.
 */
using System;
using System.Collections.Specialized;
using System.Net;

namespace Lantedor.Mobile.Interop.Video
{
    class HttpResponseWrapper : IHttpResponse
    {
        readonly HttpListenerResponse m_response;
        HttpStreaming.DataSendHandler m_dataSendHandler;
        HttpStreaming.WriteExceptionHandler m_writeExceptionHandler;

        public HttpResponseWrapper(HttpListenerResponse response)
        {
            m_response = response;
        }

        /// <summary>
        /// Stored only in this wrapper and not copied to the underlying response.
        /// </summary>
        public int ContentLength { get; set; }

        public string ContentType
        {
            get { return m_response.ContentType; }
            set { m_response.ContentType = value; }
        }

        public NameValueCollection Headers
        {
            get { return m_response.Headers; }
        }

        public bool KeepAlive
        {
            get { return m_response.KeepAlive; }
            set { m_response.KeepAlive = value; }
        }

        public bool SendChunked
        {
            get { return m_response.SendChunked; }
            set { m_response.SendChunked = value; }
        }

        public int StatusCode
        {
            get { return m_response.StatusCode; }
            set { m_response.StatusCode = value; }
        }

        public void BeginWrite(byte[] buffer)
        {
            // The response is passed as async state so the callback can end the write on its
            // stream; the callback may run on another thread.
            m_response.OutputStream.BeginWrite(buffer, 0, buffer.Length, AsyncEndWrite, m_response);
        }

        public void Flush()
        {
            m_response.OutputStream.Flush();
        }

        public void SetBeginWriteHandlers(HttpStreaming.DataSendHandler dataSend, HttpStreaming.WriteExceptionHandler writeException)
        {
            m_dataSendHandler = dataSend;
            m_writeExceptionHandler = writeException;
        }
        
        public void Write(byte[] buffer)
        {
            m_response.OutputStream.Write(buffer, 0, buffer.Length);
        }

        #region private methods
        private void AsyncEndWrite(IAsyncResult result)
        {
            var context = (HttpListenerResponse)result.AsyncState;

            try
            {
                context.OutputStream.EndWrite(result);

                // The handler is copied to a local before the null check so a change between check
                // and call can't make it null; it is always passed 0.
                var dataSent = m_dataSendHandler;
                if (dataSent != null)
                    dataSent(0);
            }
            catch (Exception e)
            {
                // Failures from EndWrite and from the data-sent handler both arrive here; with no
                // exception handler set the exception is swallowed.
                var writeException = m_writeExceptionHandler;
                if (writeException != null)
                    writeException(e);
            }
        }
        #endregion
    }
}
