/*
 * Login step that asks the server for its API version. A failed call becomes an error state, and a
 * 404 is split by a follow-up link test into unsupported version or wrong port. A successful call
 * records whether the server uses SSL and then compares the reported version with a minimum. The
 * shared instance is created on first access and reused.
 */
using Android.App;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;

namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStateContactingServer : LoginStateBase
    {
        /// <summary>
        /// Example: "3.1" is below 3.2 and is rejected, while "3.2.0" and "3.10" compare as higher
        /// and pass.
        /// </summary>
        private readonly System.Version MinimumServerVersion = new System.Version(3, 2);
        private static LoginStateContactingServer m_instance;
        public static LoginStateContactingServer Instance => m_instance ?? (m_instance = new LoginStateContactingServer());

        public override string ProgressMessage => Application.Context.GetString(Resource.String.LoginStateContactingServer);

        public LoginStateContactingServer()
            : base(LoginStateType.ContactingServer, loginInProgress: true, loggedIn: false)
        {
        }

        public override async System.Threading.Tasks.Task OnLogin(ILoginContext context)
        {
            try
            {
                var serverVersionResult = await context.ViewModel.GetServerApiVersionAsync();

                if (!serverVersionResult.Item1.Succeeded)
                {
                    // A 404 means the host answered but had no version endpoint. If the link test
                    // then succeeds the server is too old; otherwise the port is taken as wrong.
                    if (serverVersionResult.Item1.Error is RestApiResponseException exception
                        && exception.IsHttpError
                        && exception.ErrorCode == 404)
                    {
                        var testLinkResult = await context.ViewModel.TestLinkAsync();
                        if (testLinkResult.Succeeded)
                        {
                            context.SetErrorState(LoginFailureReason.UnsupportedServerVersion);
                        }
                        else
                        {
                            context.SetErrorState(LoginFailureReason.InvalidPort);
                        }
                    }
                    else
                    {
                        Logger.TraceWarning("Unable to get the server api version. Exception: {0}", serverVersionResult.Item1.Error);
                        HandleRestApiError(serverVersionResult.Item1, context);
                    }

                    return;
                }

                // Item2 of the tuple is stored only on success and before the version check, so it
                // is set even if the version is then rejected.
                context.ServerIsConfiguredWithSsl = serverVersionResult.Item2;

                var serverApiVersion = serverVersionResult.Item1.Result.ApiVersion;
                if (System.Version.TryParse(serverApiVersion, out var serverVersion) && serverVersion >= MinimumServerVersion)
                {
                    context.SetNextState(LoginStateType.ValidatingCredentials);
                }
                else
                {
                    // Also reached when the text does not parse, such as null or "abc". The raw
                    // string is passed along as the argument for the error message.
                    context.SetErrorState(LoginFailureReason.UnsupportedServerVersion, serverApiVersion);
                }
            }
            catch (System.Exception exception)
            {
                Logger.TraceError("LoginStateContactingServer, Unexpected error during login: {0}", exception);
                context.SetErrorState(LoginFailureReason.UnexpectedError);
            }
        }
    }
}
