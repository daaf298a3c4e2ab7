/*
 * Drives PDA streaming in steps that must run in order. GetUploadUrl stores the server's upload
 * URL in StreamUploadUrl, and GetUploadStream opens a multipart upload to it in m_uploadStream.
 * SendFrameIfNecessary then pushes JPEG frames, throttled by a frame-rate enforcer, until
 * StopPdaStreaming ends and disposes the stream. Both server calls go through
 * ExecuteAsyncWithRetry, which may log in again and repeat the request. Each server call owns a
 * token-source field whose non-null value marks it as running, so Cancel can abort it and a
 * concurrent second call throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Helpers;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// View model for PdaStreaming
    /// </summary>
    public class PdaStreamingViewModel : ViewModelBase
    {
        /// <summary>
        /// Guards both token-source fields and m_uploadStream; frame sending and EndRequest run
        /// outside it.
        /// </summary>
        private readonly object m_lock = new object();
        private CancellationTokenSource m_streamUploadCts;
        private CancellationTokenSource m_streamUploadRequestCts;

        /// <summary>
        /// Decides from a millisecond tick count whether a frame is due. TestSetFrameRateEnforcer
        /// can swap it out.
        /// </summary>
        private IFrameRateEnforcer m_frameRateEnforcer = new FrameRateEnforcer();

        /// <summary>
        /// The upload URL used for PDA streaming
        /// </summary>
        public string StreamUploadUrl { get; private set; }

        /// <summary>
        /// Set by GetUploadStream and cleared by StopPdaStreaming. SendFrameIfNecessary and
        /// StopPdaStreaming throw while it is null.
        /// </summary>
        private IHttpMultipartRequest m_uploadStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdaStreamingViewModel"/> class
        /// </summary>
        /// <param name="connectionId">The connection's unique identifier.</param>
        public PdaStreamingViewModel(Guid connectionId = new Guid())
            : base(connectionId)
        {
            m_streamUploadCts = null;
            m_streamUploadRequestCts = null;
            m_uploadStream = null;
        }

        /// <summary>
        /// Synchronous cancellation of any pending operation
        /// </summary>
        public override void Cancel()
        {
            // The base cancels any relogin or settings update started by a retry; then this
            // class's two server calls are cancelled.
            base.Cancel();

            lock (m_lock)
            {
                // Order is important !! 
                if (m_streamUploadRequestCts != null)
                {
                    m_streamUploadRequestCts.Cancel();
                }

                if (m_streamUploadCts != null)
                {
                    m_streamUploadCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Retrieves Upload Stream for Pda Streaming
        /// </summary>
        public async Task<RestApiCommandResult<IHttpMultipartRequest>> GetUploadStream()
        {
            lock (m_lock)
            {
                if (m_streamUploadCts != null)
                {
                    throw new InvalidOperationException("GetUploadStream command already in progress, cancel the current operation before attempting a new one");
                }

                if (string.IsNullOrEmpty(StreamUploadUrl))
                {
                    throw new InvalidOperationException("PDA streaming must be retrieved via GetStreamUrl first");
                }

                if (ScMobileAuthenticationProvider.ConnectionInfo == null)
                {
                    throw new AuthenticationException("Must be connected before calling GetUploadUrl");
                }

                // Created inside the lock, so the in-progress check and the claim are atomic.
                // InternalGetUploadStream reads this field for its token.
                m_streamUploadCts = new CancellationTokenSource();
            }

            try
            {
                var result = await ExecuteAsyncWithRetry(m_streamUploadCts.Token, ScMobileAuthenticationProvider.ConnectionInfo, InternalGetUploadStream).ConfigureAwait(false);

                // A cancel that arrives during the call becomes an OperationCanceledException,
                // caught below. A cancelled call therefore returns a failed result and leaves
                // m_uploadStream unchanged.
                m_streamUploadCts.Token.ThrowIfCancellationRequested();
                lock (m_lock)
                {
                    m_uploadStream = result.Result;
                    m_streamUploadCts = null;
                }

                return result;
            }
            catch (OperationCanceledException e)
            {
                Logger.TraceDebug("PdaStreamingViewModel.GetUploadStream canceled");
                return new RestApiCommandResult<IHttpMultipartRequest>(e, "");
            }
            finally
            {
                lock (m_lock)
                {
                    // Runs on every exit, including exceptions that are not cancellations, so a
                    // later call is never blocked.
                    m_streamUploadCts = null;
                }
            }
        }

        /// <summary>
        /// Retrieve the URL for PDA Streaming
        /// </summary>
        public async Task<RestApiCommandResult<StreamUploadRequestResult>> GetUploadUrl()
        {
            lock (m_lock)
            {
                if (m_streamUploadRequestCts != null)
                {
                    throw new InvalidOperationException("GetUploadUrl command already in progress, cancel the current operation before attempting a new one");
                }

                if (ScMobileAuthenticationProvider.ConnectionInfo == null)
                {
                    throw new AuthenticationException("Must be connected before calling GetUploadUrl");
                }

                m_streamUploadRequestCts = new CancellationTokenSource();
            }

            try
            {
                var result = await ExecuteAsyncWithRetry(m_streamUploadRequestCts.Token, ScMobileAuthenticationProvider.ConnectionInfo, InternalGetUploadUrl).ConfigureAwait(false);

                // Same cancel handling as GetUploadStream: StreamUploadUrl keeps its previous
                // value.
                m_streamUploadRequestCts.Token.ThrowIfCancellationRequested();
                lock (m_lock)
                {
                    // Unhandled exception thrown, no need to set StreamUploadUrl
                    if (result.Error != null)
                    {
                        Logger.TraceDebug("PdaStreamingViewModel.GetUploadUrl RestApiException");
                        // The error is rewrapped in a new result, StreamUploadUrl stays unchanged,
                        // and the finally block clears the token source.
                        return new RestApiCommandResult<StreamUploadRequestResult>(result.Error, "");
                    }

                    StreamUploadUrl = result.Result.RedirectUrl;
                    m_streamUploadRequestCts = null;
                }

                return result;
            }
            catch (OperationCanceledException e)
            {
                Logger.TraceDebug("PdaStreamingViewModel.GetUploadUrl canceled");
                return new RestApiCommandResult<StreamUploadRequestResult>(e, "");
            }
            finally
            {
                lock (m_lock)
                {
                    m_streamUploadRequestCts = null;
                }
            }
        }

        private Task<RestApiCommandResult<StreamUploadRequestResult>> InternalGetUploadUrl(ConnectionInfo connectionInfo)
        {
            // Reads the field at call time, so it must only run while GetUploadUrl keeps it set,
            // including the repeat after a relogin.
            return new StreamUploadRequestCommand(connectionInfo).ExecuteAsync(m_streamUploadRequestCts.Token);
        }

        private Task<RestApiCommandResult<IHttpMultipartRequest>> InternalGetUploadStream(ConnectionInfo connectionInfo)
        {
            // Uses the StreamUploadUrl current at each call, so a repeat after a relogin targets
            // the same URL.
            return new StreamUploadCommand(connectionInfo, StreamUploadUrl).ExecuteAsync(m_streamUploadCts.Token);
        }

        /// <summary>
        /// Sends a frame if it is necessary/possible
        /// </summary>
        public async Task<bool> SendFrameIfNecessary(byte[] frameData)
        {
            lock (m_lock)
            {
                // Only the null check is locked and the send below is not, so StopPdaStreaming
                // must not overlap a send.
                if (m_uploadStream == null)
                {
                    throw new InvalidOperationException(
                        "Need to initiate the stream upload connection before sending any frames");
                }
            }

            try
            {
                // Example: if the enforcer says no frame is due at this tick, the frame is dropped
                // and false is returned. Otherwise the bytes go out with the JPEG content type and
                // true is returned.
                if (m_frameRateEnforcer.NeedToProcess(Environment.TickCount))
                {
                    await m_uploadStream.Send(frameData, ContentTypes.ImageJpeg);
                    return true;
                }
                return false;
            }
            catch (Exception exc)
            {
                Logger.TraceError("PdaStreamingViewModel.SendFrameIfNecessary error: {0}", exc);
                throw;
            }
        }

        /// <summary>
        /// Stops PDA streaming and cleans out the stream in the view model
        /// </summary>
        public async Task StopPdaStreaming()
        {
            lock (m_lock)
            {
                if (m_uploadStream == null)
                {
                    throw new InvalidOperationException("No stream connection has been established");
                }
            }

            try
            {
                // If EndRequest throws, the error is logged and rethrown, but the stream is still
                // disposed in the finally block.
                await m_uploadStream.EndRequest();
            }
            catch (Exception exc)
            {
                Logger.TraceError("PdaStreamingViewModel.StopPdaStreaming error: {0}", exc);
                throw;
            }
            finally
            {
                lock (m_lock)
                {
                    m_uploadStream.Dispose();
                    // After this, no frames can be sent until GetUploadStream opens a new stream.
                    // StreamUploadUrl is kept, so GetUploadUrl need not run again.
                    m_uploadStream = null;
                }
            }
        }

        /// <summary>
        /// Internal hook that replaces the frame-rate enforcer used by SendFrameIfNecessary.
        /// </summary>
        internal void TestSetFrameRateEnforcer(IFrameRateEnforcer enforcer)
        {
            m_frameRateEnforcer = enforcer;
        }
    }
}
