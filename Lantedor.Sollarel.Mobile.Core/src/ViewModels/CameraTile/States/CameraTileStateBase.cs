/*
 * Shared base for the tile's state objects. Each state reports its type, can be flagged as
 * canceled, and receives player-state events, stream events and an OnStreaming call from the tile
 * context. Events that a subclass does not handle fall through to the base handlers here, which
 * log a warning and drop them. Each subclass decides through IsTransitionAllowed which target
 * states the context may move to. HandleRestApiError turns a failed REST command result into one
 * context call, either a move to Stopped or an error state with a failure reason.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public abstract class CameraTileStateBase
    {
        public CameraTileStateType StateType { get; private set; }

        /// <summary>
        /// Only this class can set the flag: the constructor clears it and Cancel raises it.
        /// Nothing lowers it again afterwards, so a canceled state object stays canceled.
        /// </summary>
        internal bool CancellationRequested { get; private set; }

        protected CameraTileStateBase(CameraTileStateType stateType)
        {
            StateType = stateType;
            CancellationRequested = false;
        }

        /// <summary>
        /// Only raises the flag and interrupts nothing, so running work notices the cancel only
        /// when it next checks CancellationRequested.
        /// </summary>
        public virtual void Cancel()
        {
            CancellationRequested = true;
        }

        public virtual void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            Logger.TraceWarning("CameraTileStateBase -> HandlePlayerStateEvent : dropping player state event {0}, current state is {1}", playerStateEvent.EventTypeName, StateType);
        }

        public virtual void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            Logger.TraceWarning("CameraTileStateBase -> HandleStreamEvent : dropping event {0}, current state is {1}", streamEvent.EventTypeName, StateType);
        }

        /// <summary>
        /// The default does nothing. States that start work when streaming begins, such as None and
        /// Contacting, override it.
        /// </summary>
        public virtual async Task OnStreaming(ICameraTileContext context)
        {
        }

        /// <summary>
        /// Each shown state returns true for allowed targets, logs a warning and returns false for
        /// refused ones, and throws ArgumentOutOfRangeException for any value outside its cases.
        /// </summary>
        public abstract bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context);

        /// <summary>
        /// A succeeded result returns at once with no state change. Otherwise the error type picks
        /// exactly one context call. For example, an HTTP response error with code 401 gives
        /// InvalidCredentials, while a 500 gives UnexpectedError.
        /// </summary>
        protected void HandleRestApiError<T>(RestApiCommandResult<T> result, ICameraTileContext context)
        {
            if (result.Succeeded)
                return;

            var canceledException = result.Error as OperationCanceledException;
            if (canceledException != null)
            {
                if (canceledException.CancellationToken.IsCancellationRequested)
                {
                    // We restore ourselves to stop state because CameraTileStateContacting has a special case for cancellations
                    context.SetNextState(CameraTileStateType.Stopped);
                }
                else
                {
                    // It is possible to have a canceledException that was not triggered by a cancel token
                    context.SetErrorState(CameraTileFailureReason.CannotContactServer);
                }
            }
            else if (result.Error is RestApiResponseException)
            {
                var resException = (RestApiResponseException)result.Error;
                // Non-HTTP response errors pass their exception message straight to the error
                // state, so the text shown comes from the exception rather than from a failure
                // reason.
                if (!resException.IsHttpError)
                {
                    context.SetErrorState(resException.Message);
                }
                else
                {
                    Logger.TraceError("CameraTile - RestApiError http error. Type:{0}  Error: {1}", typeof(T), result.Error);
                    // Only Unauthorized is singled out. Every other HTTP status maps to
                    // UnexpectedError.
                    if (resException.ErrorCode == (int)HttpStatusCode.Unauthorized)
                        context.SetErrorState(CameraTileFailureReason.InvalidCredentials);
                    else
                        context.SetErrorState(CameraTileFailureReason.UnexpectedError);
                }
            }
            else if (result.Error is CertificateErrorException)
            {
                var ctEx = (CertificateErrorException)result.Error;
                Logger.TraceError("CameraTile - CertificateErrorException error. Type:{0}  Error: {1}", typeof(T), ctEx);
                context.SetErrorState(CameraTileFailureReason.InvalidServerCertificate);
            }
            else if (result.Error is ConnectionErrorException)
            {
                var conEx = (ConnectionErrorException)result.Error;
                Logger.TraceError("CameraTile - ConnectionErrorException error. Type:{0}  Error: {1}", typeof(T), conEx);
                context.SetErrorState(CameraTileFailureReason.CannotContactServer);
            }
            else if (result.Error is NetworkReachabilityException)
            {
                Logger.TraceError("CameraTile - NetworkReachabilityException error. Type:{0}  Error: {1}", typeof(T), result.Error);
                context.SetErrorState(CameraTileFailureReason.NetworkNotReachable);
            }
            else
            {
                // Any other error type ends here, and so does a failed result whose Error is null,
                // because none of the type tests above match null.
                Logger.TraceError("CameraTile - RestApiError error. Type:{0}  Error: {1}", typeof(T), result.Error);
                context.SetErrorState(CameraTileFailureReason.UnexpectedError);
            }
        }
    }
}
