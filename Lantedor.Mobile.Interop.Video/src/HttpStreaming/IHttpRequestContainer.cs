/*
 * Collects request header bytes passed in as arrays and reports when the header has been received.
 */
using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    public interface IHttpRequestContainer
    {
        void TryInitialize();
        void AppendHeaderBytes(byte[] data);
        Boolean HeaderReceived { get; }
    }
}
