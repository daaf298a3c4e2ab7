using Android.App;

using Lantedor.Mobile.Core.Diagnostics;

using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStatePending : LoginStateBase
    {
        /// <summary>
        /// Used when the user enters no port, e.g. "host" becomes "host:8100".
        /// </summary>
        private const int DefaultPort = 8100;
        private const int HttpDefaultPort = 80;
        private const string HttpDefaultPortExplicitInUrl = ":80"; // To avoid adding port 80 if entered by the user
        private const string URiFormat = "http://{0}";
        private static LoginStatePending m_instance;
        public static LoginStatePending Instance => m_instance ?? (m_instance = new LoginStatePending());

        public override string ProgressMessage => Application.Context.GetString(Resource.String.LoginStateValidatingUserInputs);

        public LoginStatePending()
            : base(LoginStateType.Pending, loginInProgress: true, loggedIn: false)
        {
        }

        public override async System.Threading.Tasks.Task OnLogin(ILoginContext context)
        {
            // We construct a URI with the server address that has been inputted by the user
            // to determine if it is a valid address.
            string uriText = string.Format(CultureInfo.InvariantCulture, URiFormat, context.ServerAddress);
            Logger.TraceDebug("Try login with the following Uri {0}", uriText);

            try
            {
                // Parsing under the http scheme checks the address. Any parse failure is reported
                // as an invalid server address.
                Uri uri = new Uri(uriText, UriKind.Absolute);

                // If no port was entered by the user, the default port is used.
                if (uri.Port == HttpDefaultPort)
                {
                    // A port of 80 can be implied or typed. Only an address without ":80" in its
                    // text gets the default port. "host:80" is kept as typed.
                    if (!context.ServerAddress.Contains(HttpDefaultPortExplicitInUrl))
                    {
                        // The address is rebuilt from the host alone, so any path the user typed
                        // is dropped.
                        string serverAddress = uri.Host + ":" + DefaultPort;
                        context.ServerAddress = serverAddress;
                    }
                }

                context.SetNextState(LoginStateType.ContactingServer);
            }
            catch
            {
                Logger.TraceWarning("Invalid server address in login page: {0}", context.ServerAddress);
                context.SetErrorState(LoginFailureReason.InvalidServerAddress);
            }
        }
    }
}
