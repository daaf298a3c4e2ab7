/*
 * Base for the login state objects that a login context moves between. Each state fixes its type
 * and its in-progress and logged-in flags at construction. Derived states override OnLogin to do
 * their step and pick the next state through the context. The shared error handler turns a failed
 * login result into either a return to the None state or an error state with a failure reason, by
 * testing the error's runtime type against a fixed sequence of exception types.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    public abstract class LoginStateBase
    {
        public bool LoginInProgress { get; private set; }

        public bool LoggedIn { get; private set; }

        /// <summary>
        /// Empty unless a derived state overrides it; LoginStatePending supplies a text.
        /// </summary>
        public virtual string ProgressMessage
        {
            get { return string.Empty; }
        }

        public LoginStateType StateType { get; private set; }

        /// <summary>
        /// The three values are set once here, and private setters keep them fixed for the object's
        /// life.
        /// </summary>
        protected LoginStateBase(LoginStateType stateType, bool loginInProgress, bool loggedIn)
        {
            StateType = stateType;
            LoginInProgress = loginInProgress;
            LoggedIn = loggedIn;
        }

        /// <summary>
        /// Default does nothing and calls nothing on the context, so a state that does not override
        /// it does not move the flow when login is requested.
        /// </summary>
        public virtual async Task OnLogin(ILoginContext context)
        {
        }

        protected virtual void HandleRestApiError(SollarelLoginResult result, ILoginContext context)
        {
            // A successful result is ignored, so callers may pass any result.
            if (result.Succeeded)
            {
                return;
            }
            // A cancellation whose own token was cancelled goes quietly back to None with no error
            // shown; one raised without that token being cancelled is reported as an unreachable
            // server.
            if (result.Error is OperationCanceledException)
            {
                var cancelError = (OperationCanceledException)result.Error;
                if (cancelError.CancellationToken.IsCancellationRequested)
                {
                    context.SetNextState(LoginStateType.None);
                }
                else
                {
                    context.SetErrorState(LoginFailureReason.CannotContactServer);
                }
            }
            else if (result.Error is RestApiResponseException)
            {
                var apiHttpRestApiError = (RestApiResponseException)result.Error;

                LoginFailureReason reason;

                // Only 401 and 403 get their own reasons; any other code, such as 500, becomes
                // UnexpectedError, and the exception message is passed along with the error state.
                switch (apiHttpRestApiError.ErrorCode)
                {
                    case 401:
                        reason = LoginFailureReason.InvalidCredentials;
                        break;
                    case 403:
                        reason = LoginFailureReason.AccessDenied;
                        break;
                    default:
                        reason = LoginFailureReason.UnexpectedError;
                        break;
                }

                Logger.TraceWarning("RestApiError Http error during login. ErrorCode: {0} Error: {1}", apiHttpRestApiError.ErrorCode, result.Error);
                context.SetErrorState(reason, apiHttpRestApiError.Message);
            }
            else if (result.Error is ConnectionErrorException)
            {
                var connectionError = (ConnectionErrorException)result.Error;
                context.SetErrorState(LoginFailureReason.CannotContactServer, connectionError);
            }
            else if (result.Error is SollarelEndPointException)
            {
                // The locator could not name the service (LoginViewModel returns this error): the
                // brand's "cannot contact server" text, with the reason.
                context.SetErrorState(LoginFailureReason.CannotContactServer, result.Error.Message);
            }
            else if (result.Error is NetworkReachabilityException)
            {
                Logger.TraceError("NetworkReachabilityException error during login. Error: {0}", result.Error);
                context.SetErrorState(LoginFailureReason.NetworkNotReachable);
            }
            else if (result.Error is CertificateErrorException)
            {
                var certificateError = (CertificateErrorException)result.Error;
                Logger.TraceError("CertificateErrorException error: {0}", certificateError);

                // Check if it is a Mono.Security.Protocol.Tls.TlsException.
                var webException = certificateError.InnerException as System.Net.WebException;
                // This walk of inner exceptions only adds a log line; the reported reason is
                // InvalidServerCertificate whatever the nesting.
                if (webException != null && webException.InnerException != null && webException.InnerException is System.IO.IOException)
                {
                    var ioException = (System.IO.IOException)webException.InnerException;
                    if (ioException.InnerException != null && ioException.InnerException.GetType().ToString() == "Mono.Security.Protocol.Tls.TlsException")
                    {
                        Logger.TraceError("Mono.Security.Protocol.Tls.TlsException: {0}", webException);
                    }
                }

                context.SetErrorState(LoginFailureReason.InvalidServerCertificate);
            }
            else
            {
                // Any error type not matched above, including a null error on a failed result,
                // lands here.
                Logger.TraceError("RestApiError error during login. Error: {0}", result.Error);
                context.SetErrorState(LoginFailureReason.UnexpectedError);
            }
        }
    }
}
