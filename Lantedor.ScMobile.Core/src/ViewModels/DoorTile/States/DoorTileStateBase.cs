/*
 * Base class for the door tile's states. Each state fixes its DoorTileStateType when it is built
 * and decides, through IsTransitionAllowed, which states may follow it. It may also override
 * Cancel, Complete and OnStreaming. HandleRestApiError turns a failed REST result into one call on
 * the shared IDoorTileContext: either SetNextState to Stopped or a SetErrorState overload. This
 * lets every state report failures the same way.
 */
using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile.States
{
    public abstract class DoorTileStateBase
    {
        /// <summary>
        /// Gets the state type
        /// </summary>
        public DoorTileStateType StateType { get; private set; }


        /// <summary>
        /// Set only by Cancel and never reset here, so a state object stays cancelled once Cancel
        /// has run on it.
        /// </summary>
        internal bool CancellationRequested { get; private set; }

        #region Construction

        protected DoorTileStateBase(DoorTileStateType type)
        {
            StateType = type;
        }

        #endregion

        /// <summary>
        /// Subclasses answer whether the given next state may follow this one. The overrides shown
        /// return false for refused types and throw ArgumentOutOfRangeException for values their
        /// switch does not list.
        /// </summary>
        public abstract bool IsTransitionAllowed(DoorTileStateType state, IDoorTileContext context);

        /// <summary>
        /// Marks the state as cancelled.
        /// </summary>
        public virtual void Cancel()
        {
            CancellationRequested = true;
        }

        /// <summary>
        /// The base only runs preCompletedAction when it is non-null. It does not read isError;
        /// only an override can act on it.
        /// </summary>
        public virtual void Complete(Action preCompletedAction, bool isError = false)
        {
            preCompletedAction?.Invoke();
        }

        /// <summary>
        /// By default this does nothing and completes at once. DoorTileStateNone overrides it to
        /// move the context to Starting.
        /// </summary>
        public virtual async Task OnStreaming(IDoorTileContext context)
        {
        }

        /// <summary>
        /// Does nothing when the result succeeded. Checks run in a fixed order, and the first
        /// matching exception type requests one state change on the context and returns.
        /// </summary>
        protected void HandleRestApiError<T>(RestApiCommandResult<T> result, IDoorTileContext context)
        {
            if (!result.Succeeded)
            {
                var cancelException = result.Error as OperationCanceledException;
                if (cancelException != null)
                {
                    // A cancel on the command's own token is a requested stop and leads to
                    // Stopped. An OperationCanceledException whose token was not cancelled is
                    // reported as CannotContactServer instead.
                    if (cancelException.CancellationToken.IsCancellationRequested)
                    {
                        Logger.TraceDebug("DoorTileStateBase -- Setting state to stopped due to cancellation requested");
                        context.SetNextState(DoorTileStateType.Stopped);
                    }
                    else
                    {
                        context.SetErrorState(DoorTileFailureReason.CannotContactServer);
                    }
                    return;
                }

                if (result.Error is RestApiResponseException)
                {
                    var restApiException = (RestApiResponseException)result.Error;
                    // A RestApiResponseException that is not an HTTP error passes its message to
                    // the context rather than a failure reason.
                    if (!restApiException.IsHttpError)
                    {
                        context.SetErrorState(restApiException.Message);
                        return;
                    }
                    Logger.TraceError("CameraTile - RestApiError http error. Type:{0}  Error: {1}",
                               typeof(T), result.Error);

                    // Example: HTTP 401 gives InvalidCredentials, while 404 or 500 falls through
                    // to UnexpectedError.
                    if (restApiException.ErrorCode == (int) System.Net.HttpStatusCode.Unauthorized)
                    {
                        context.SetErrorState(DoorTileFailureReason.InvalidCredentials);
                        return;
                    }
                    context.SetErrorState(DoorTileFailureReason.UnexpectedError);
                    return;
                }

                if (result.Error is CertificateErrorException)
                {
                    var certificateException = (CertificateErrorException)result.Error;
                    Logger.TraceError("CameraTile - CertificateErrorException error. Type:{0}  Error: {1}",
                               typeof(T), certificateException);
                    context.SetErrorState(DoorTileFailureReason.InvalidServerCertificate);
                    return;
                }

                if (result.Error is ConnectionErrorException)
                {
                    var connectionErrorException = (ConnectionErrorException)result.Error;
                    Logger.TraceError("CameraTile - ConnectionErrorException error. Type:{0}  Error: {1}",
                               typeof(T), connectionErrorException);
                    context.SetErrorState(DoorTileFailureReason.CannotContactServer);
                    return;
                }

                if (result.Error is NetworkReachabilityException)
                {
                    Logger.TraceError("CameraTile - NetworkReachabilityException error. Type:{0}  Error: {1}", 
                        typeof(T), result.Error);
                    context.SetErrorState(DoorTileFailureReason.NetworkNotReachable);
                    return;
                }

                // All other exceptions are "unexpected" in the context of setting up a door tile
                Logger.TraceError("CameraTile - RestApiError error. Type:{0}  Error: {1}",
                                  typeof (T), result.Error);
                context.SetErrorState(DoorTileFailureReason.UnexpectedError);
            }
        }
    }
}
