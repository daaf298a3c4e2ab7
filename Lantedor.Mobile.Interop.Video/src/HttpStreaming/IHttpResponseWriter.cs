/*
 * Sends byte buffers, flushes, and takes callbacks for send progress and write exceptions.
 */
using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    public interface IHttpResponseWriter
    {
        Int32 SendData(Byte[] buffer);
        void Flush();
        void SetWriteHandlers(DataSendHandler dataSend, WriteExceptionHandler writeException);
    }
}
