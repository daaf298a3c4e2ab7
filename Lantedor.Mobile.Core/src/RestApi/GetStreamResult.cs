using Lantedor.Mobile.Core.Http;
using System;

namespace Lantedor.Mobile.Core.RestApi
{
    public class GetStreamResult : IDisposable
    {
        private bool m_disposed;

        /// <summary>
        /// Information about the http response
        /// </summary>
        public HttpResponseInformation HttpResponseInformation { get; private set; }

        /// <summary>
        /// Instance HttpResponseInformation to be wrapped
        /// </summary>
        /// <param name="httpResponseInformation">Information about the http response</param>
        internal void Initialize(HttpResponseInformation httpResponseInformation)
        {
            // Requiring a stream here lets Dispose call ResponseStream.Dispose without a null
            // check. A null argument throws NullReferenceException rather than ArgumentException.
            if(httpResponseInformation.ResponseStream == null)
            {
                throw new ArgumentException("Should only be called with HttpResponseInformation with a response stream");
            }

            HttpResponseInformation = httpResponseInformation;
        }

        /// <summary>
        /// IDisposableObject.Dispose()
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by IDisposableObject.Dispose()
        /// Dispose proc
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops.
            if(!m_disposed)
            {
                // The stream is released only on an explicit Dispose. The finalizer path leaves it
                // alone, since managed objects may already be finalized by then.
                if(disposing)
                {
                    // No need to lock because there is no need to worry about thread safety here

                    if(HttpResponseInformation != null)
                    {
                        HttpResponseInformation.ResponseStream.Dispose();
                        // After disposal, readers see a null HttpResponseInformation.
                        HttpResponseInformation = null;
                    }
                }
                m_disposed = true;
            }
        }

        /// <summary>
        /// GetStreamResult Finalizer
        /// </summary>
        ~GetStreamResult()
        {
            Dispose(false);
        }
    }
}
