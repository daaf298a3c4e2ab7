/*
 * Supplies a request container and receives a success flag when an asynchronous read ends.
 */
using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    public interface IHttpRequestStateDispatcher
    {
        IHttpRequestContainer RetrieveRequestContainer();
        void NotifyRequestAsyncReadEnd(Boolean success);
    }
}
