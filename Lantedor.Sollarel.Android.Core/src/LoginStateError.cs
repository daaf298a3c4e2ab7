/*
 * Error state of the login flow. It keeps a failure reason, optional format arguments and a
 * details string. From these it builds a user-facing message on demand, taken from either the
 * white-label strings or the Android string resources.
 */
using System.Globalization;

using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Sollarel.Android.Core
{
    public class LoginStateError : LoginStateBase
    {
        /// <summary>
        /// Kept apart from the formatted message; ErrorMessage never reads it.
        /// </summary>
        public string ErrorDetails { get; private set; }

        public string ErrorMessage
        {
            get
            {
                string format = null;
                int id = 0;

                // CannotContactServer reads its text from the white-label provider; every other
                // listed reason picks an Android resource id, and a reason not listed leaves id at
                // 0 for the GetString call below.
                switch (m_reason)
                {
                    case LoginFailureReason.CannotContactServer:
                        format = DependencyResolver.Container.Resolve<IWhiteLabelProvider>().Strings.LoginStateCannotContactServer;
                        break;
                    case LoginFailureReason.InvalidCredentials:
                        id = Resource.String.LoginStateInvalidCredentials;
                        break;
                    case LoginFailureReason.AccessDenied:
                        id = Resource.String.LoginStateAccessDenied;
                        break;
                    case LoginFailureReason.UnexpectedError:
                        id = Resource.String.LoginStateUnknownException;
                        break;
                    case LoginFailureReason.Cancelled:
                        id = Resource.String.LoginStateCancelled;
                        break;
                    case LoginFailureReason.NetworkNotReachable:
                        id = Resource.String.LoginStateNetworkNotReachable;
                        break;
                    case LoginFailureReason.InvalidServerCertificate:
                        id = Resource.String.LoginStateInvalidServerCertificate;
                        break;
                    case LoginFailureReason.InvalidPort:
                        id = Resource.String.LoginStateInvalidPort;
                        break;
                    case LoginFailureReason.NoMobileKey:
                        id = Resource.String.LoginStateNoMobileKey;
                        break;
                    case LoginFailureReason.UnsupportedUserRole:
                        id = Resource.String.LoginStateUnsupportedUserRole;
                        break;
                }

                // If the string reference was not set with the id, get it from the Android string resources
                if (format == null)
                {
                    format = global::Android.App.Application.Context.GetString(id);
                }

                // Arguments are applied only when present, so a text containing braces is returned
                // unchanged when none are given; with a format "Cannot reach {0}" and args
                // ["timeout"], the invariant-culture result is "Cannot reach timeout".
                if (m_args != null && m_args.Length > 0)
                {
                    format = string.Format(CultureInfo.InvariantCulture, format, m_args);
                }

                return format;
            }
        }

        // Store the failure reason enum
        private LoginFailureReason m_reason;

        // Store the failure details
        private object[] m_args;

        public LoginStateError(LoginFailureReason reason, string details, params object[] args)
            : base(LoginStateType.Error, false, false)
        {
            m_reason = reason;
            m_args = args;
            ErrorDetails = details;
        }

        /// <summary>
        /// A call with one extra string argument binds to the other constructor, because string
        /// matches its details parameter better than object does, so that string becomes
        /// ErrorDetails rather than a format argument; this overload sets details to an empty
        /// string.
        /// </summary>
        public LoginStateError(LoginFailureReason reason, params object[] args)
            : this(reason, string.Empty, args)
        {
        }
    }
}
