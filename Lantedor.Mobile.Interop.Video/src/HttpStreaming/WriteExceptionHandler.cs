/*
 * Callback signature that receives an exception; it is passed alongside DataSendHandler to
 * SetWriteHandlers.
 */
using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    public delegate void WriteExceptionHandler(Exception exception);
}
