using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Base for the camera tile state machine. Events that a derived state does not handle are
    /// logged and dropped.
    /// </summary>
    public abstract class CameraTileStateBase
    {
        /// <summary>
        /// Indicates the state that <see cref="CameraTileStateBase"/> represent.
        /// </summary>
        public CameraTileStateType StateType { get; private set; }

        /// <summary>
        /// Indicates whether the cancel event occured
        /// </summary>
        internal bool CancellationRequested { get; private set; }

        protected CameraTileStateBase(CameraTileStateType stateType)
        {
            StateType = stateType;
            CancellationRequested = false;
        }

        /// <summary>
        /// Cancels the active state.
        /// </summary>
        public virtual void Cancel()
        {
            // This only sets a flag, and derived states or callers must check
            // CancellationRequested themselves.
            CancellationRequested = true;
        }

        /// <summary>
        /// Method that must be overriden to handle player states.
        /// </summary>
        /// <param name="playerStateEvent"></param>
        /// <param name="context"></param>
        public virtual void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            Logger.TraceWarning("CameraTileStateBase -> HandlePlayerStateEvent : dropping player state event {0}, current state is {1}", playerStateEvent.EventTypeName, StateType);
        }

        /// <summary>
        /// Method that must be overriden to handle events.
        /// </summary>
        /// <param name="streamEvent"></param>
        /// <param name="context"></param>
        public virtual void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            Logger.TraceWarning("CameraTileStateBase -> HandleStreamEvent : dropping event {0}, current state is {1}", streamEvent.EventTypeName, StateType);
        }

        /// <summary>
        /// Can be overriden to apply specific rules before transitionning to this state.
        /// Will be called after IsTransitionAllowed.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual async Task OnStreaming(ICameraTileContext context)
        {

        }

        /// <summary>
        /// Indicates whether the transition to the next state is valid.
        /// Must be overriden in the derived class.
        /// </summary>
        /// <param name="state">New state we want to transition to.</param>
        /// <param name="context">Parameters for the transition.</param>
        /// <returns></returns>
        public abstract bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context); 

        #region Protected methods

        /// <summary>
        /// Maps a failed REST result to the next tile state. A successful result does nothing.
        /// </summary>
        protected void HandleRestApiError<T>(RestApiCommandResult<T> result, ICameraTileContext context)
        {
            if (!result.Succeeded)
            {
                var cancelExc = result.Error as OperationCanceledException;
                if (cancelExc != null)
                {
                    // A cancellation that comes from a timeout rather than from the token is
                    // treated as an unreachable server, not as a user stop.
                    if (cancelExc.CancellationToken.IsCancellationRequested)
                    {
                        // If user cancelled the operation then pass to stopped state
                        context.SetNextState(CameraTileStateType.Stopped);
                    }
                    else
                    {
                        context.SetErrorState(CameraTileFailureReason.CannotContactServer);
                    }
                }
                else if (result.Error is RestApiResponseException)
                {
                    var requestException = (RestApiResponseException)result.Error;
                    // HTTP status errors map to fixed reasons, with 401 meaning invalid
                    // credentials. Other response errors show the server's message text to the
                    // user.
                    if (requestException.IsHttpError)
                    {
                        Logger.TraceError("CameraTile - RestApiError http error. Type:{0}  Error: {1}", typeof(T), result.Error);
                        if (requestException.ErrorCode == (int)System.Net.HttpStatusCode.Unauthorized)
                        {
                            context.SetErrorState(CameraTileFailureReason.InvalidCredentials);
                        }
                        else
                        {
                            context.SetErrorState(CameraTileFailureReason.UnexpectedError);
                        }
                    }
                    else
                    {
                        // Return server error message so that it displayed to user
                        context.SetErrorState(requestException.Message);
                    }
                }
                else if(result.Error is CertificateErrorException)
                {
                    var certificateException = (CertificateErrorException)result.Error;
                    Logger.TraceError("CameraTile - CertificateErrorException error. Type:{0}  Error: {1}", typeof(T), certificateException);
                    context.SetErrorState(CameraTileFailureReason.InvalidServerCertificate);
                }
                else if (result.Error is ConnectionErrorException)
                {
                    var connectionError = (ConnectionErrorException)result.Error;
                    Logger.TraceError("CameraTile - ConnectionErrorException error. Type:{0}  Error: {1}", typeof(T), connectionError);
                    context.SetErrorState(CameraTileFailureReason.CannotContactServer);
                }
                else if (result.Error is NetworkReachabilityException)
                {
                    Logger.TraceError("CameraTile - NetworkReachabilityException error. Type:{0}  Error: {1}", typeof(T), result.Error);
                    context.SetErrorState(CameraTileFailureReason.NetworkNotReachable);
                }
                else
                {
                    Logger.TraceError("CameraTile - RestApiError error. Type:{0}  Error: {1}", typeof(T), result.Error);
                    context.SetErrorState(CameraTileFailureReason.UnexpectedError);
                }
            }
        }
        #endregion
    }
}
