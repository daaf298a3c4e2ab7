/*
 * Base for the states of a login state machine. Each state fixes its flags when it is built,
 * offers optional progress and error text, and performs its step in OnLogin by asking the
 * ILoginContext to move to another state. Subclasses share HandleRestApiError, which turns a
 * failed REST call into the next state according to the type of the error's exception. For
 * connection errors it may first try the server again over a non-SSL link before deciding.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Android.Core
{
    public abstract class LoginStateBase
    {
        /// <summary>
        /// Derived only from ErrorMessage, which is empty in the base, so this is false unless a
        /// subclass returns non-empty error text.
        /// </summary>
        public bool ContainsError { get { return !string.IsNullOrEmpty(ErrorMessage); } }
        public virtual string ErrorMessage { get { return string.Empty; } }
        public bool LoginInProgress { get; private set; }
        public bool LoggedIn { get; private set; }
        public virtual string ProgressMessage { get { return string.Empty; } }
        public LoginStateType StateType { get; private set; }

        /// <summary>
        /// The three flags are set once here and have private setters, so a state object's flags
        /// never change after construction.
        /// </summary>
        protected LoginStateBase(LoginStateType stateType, bool loginInProgress, bool loggedIn)
        {
            StateType = stateType;
            LoginInProgress = loginInProgress;
            LoggedIn = loggedIn;
        }

        /// <summary>
        /// The default step sets no next state, so a state that does not override it stays where it
        /// is when login runs.
        /// </summary>
        public virtual async System.Threading.Tasks.Task OnLogin(ILoginContext context)
        {
        }

        /// <summary>
        /// Acts only on failed results; a succeeded result leaves the state unchanged. Because it
        /// returns void, a caller that returns right after calling it does not wait for the link
        /// test in the connection-error branch, so that branch's transition can happen later.
        /// </summary>
        protected virtual async void HandleRestApiError<T>(RestApiCommandResult<T> result, ILoginContext context)
        {
            if (!result.Succeeded)
            {
                if (result.Error is OperationCanceledException)
                {
                    // If the request has been canceled (via token or clear, the context must be changed to LoginStateNone, not Login Error)
                    if (((OperationCanceledException)result.Error).CancellationToken.IsCancellationRequested)
                    {
                        context.SetNextState(LoginStateType.None);
                    }
                    else
                    {
                        // Server never responded 
                        context.SetErrorState(LoginFailureReason.CannotContactServer);
                    }
                }
                else if (result.Error is RestApiResponseException)
                {
                    var exception = (RestApiResponseException)result.Error;

                    // A response exception that is not an HTTP error passes its own message text
                    // to the error state instead of a failure reason, and skips the logging below.
                    if (!exception.IsHttpError)
                    {
                        context.SetErrorState(exception.Message);
                        return;
                    }

                    Logger.TraceError("RestApiError  Http error during login. Type:{0}  Error: {1}", typeof(T), result.Error);

                    // 401 means that the credentials are invalid
                    if (exception.ErrorCode == 401)
                    {
                        // Example: ErrorCode 401 maps to InvalidCredentials, while 403 or 500
                        // falls through to UnexpectedError.
                        context.SetErrorState(LoginFailureReason.InvalidCredentials);
                    }
                    else
                    {
                        context.SetErrorState(LoginFailureReason.UnexpectedError);
                    }
                }
                else if (result.Error is CertificateErrorException)
                {
                    var exception = (CertificateErrorException)result.Error;

                    Logger.TraceError("CertificateErrorException error: {0}", exception);

                    // Unwrapping the WebException, then the IOException, then the inner
                    // exception's type name only adds a log entry. Whatever the chain holds, the
                    // outcome is InvalidServerCertificate.
                    var innerSslError = exception.InnerException as System.Net.WebException;
                    if (innerSslError != null
                        && innerSslError.InnerException != null
                        && innerSslError.InnerException is System.IO.IOException)
                    {
                        var ioException = (System.IO.IOException)innerSslError.InnerException;
                        if (ioException.InnerException != null
                            && ioException.InnerException.GetType().ToString() == "Mono.Security.Protocol.Tls.TlsException")
                        {
                            Logger.TraceError("Mono.Security.Protocol.Tls.TlsException: {0}", innerSslError);
                        }
                    }

                    context.SetErrorState(LoginFailureReason.InvalidServerCertificate);
                }
                else if (result.Error is ConnectionErrorException)
                {
                    // The Server API failed that mean either that is misconfigured or does not support Server Api.
                    // or the https connection failed
                    // we test the link without SSL
                    if (context.ViewModel.ForceSsl)
                    {
                        // ForceSsl is switched off only for this one test, so that the link test
                        // can try a plain connection.
                        context.ViewModel.ForceSsl = false;
                        bool testLinkSucceeded;
                        try
                        {
                            var testLinkResult = await context.ViewModel.TestLinkAsync();
                            testLinkSucceeded = testLinkResult.Succeeded;
                        }
                        catch (Exception testLinkError)
                        {
                            Logger.TraceError("Link test error: {0}", testLinkError);
                            testLinkSucceeded = false;
                        }
                        finally
                        {
                            // Restored in finally, so ForceSsl is true again whether the test
                            // succeeded, failed or threw.
                            context.ViewModel.ForceSsl = true;
                        }
                        // the http connection also failed
                        if (!testLinkSucceeded)
                        {
                            // Both attempts failed, so the server is treated as unreachable. When
                            // the plain link worked, the user is instead asked to confirm the
                            // insecure login.
                            var exception = (ConnectionErrorException)result.Error;
                            Logger.TraceError("ConnectionErrorException error: {0}", exception);
                            context.SetErrorState(LoginFailureReason.CannotContactServer);
                        }
                        else
                            context.SetNextState(LoginStateType.InsecureLoginConfirmation);
                    }
                    else
                    {
                        // ForceSsl is already off here, so no plain retry is possible and the
                        // connection error goes straight to CannotContactServer.
                        var exception = (ConnectionErrorException)result.Error;
                        Logger.TraceError("ConnectionErrorException error: {0}", exception);
                        context.SetErrorState(LoginFailureReason.CannotContactServer);
                    }
                }
                else if (result.Error is NetworkReachabilityException)
                {
                    Logger.TraceError("NetworkReachabilityException error during login. Type:{0}  Error: {1}", typeof(T), result.Error);
                    context.SetErrorState(LoginFailureReason.NetworkNotReachable);
                }
                else
                {
                    // An error of any type not checked above is logged and ends as
                    // UnexpectedError.
                    Logger.TraceError("RestApiError error during login. Type:{0}  Error: {1}", typeof(T), result.Error);
                    context.SetErrorState(LoginFailureReason.UnexpectedError);
                }
            }
        }
    }
}
