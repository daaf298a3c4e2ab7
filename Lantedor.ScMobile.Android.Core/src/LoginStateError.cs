/*
 * Error state of the login flow, built from either a literal message or a failure reason with
 * optional format arguments. ErrorMessage works out the text on each read. It uses the literal
 * message if there is one; otherwise it picks a string resource by the reason and formats it with
 * the arguments.
 */
using Android.App;

using System;
using System.Globalization;

namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStateError : LoginStateBase
    {
        private readonly object[] m_args;
        private readonly string m_message;
        private readonly LoginFailureReason m_reason;

        public override string ErrorMessage
        {
            get
            {
                // A literal message from the string constructor takes priority, so the reason is
                // not consulted.
                if (!string.IsNullOrEmpty(m_message))
                {
                    return m_message;
                }

                // Stays 0 for any reason that has no case below.
                int errMsgId = 0;
                switch (m_reason)
                {
                    case LoginFailureReason.CannotContactServer:
                        errMsgId = Resource.String.LoginStateCannotContactServer;
                        break;
                    case LoginFailureReason.InvalidCredentials:
                        errMsgId = Resource.String.LoginStateInvalidCredentials;
                        break;
                    case LoginFailureReason.InvalidServerAddress:
                        errMsgId = Resource.String.LoginStateInvalidServerAddress;
                        break;
                    case LoginFailureReason.UnexpectedError:
                        errMsgId = Resource.String.LoginStateUnknownException;
                        break;
                    case LoginFailureReason.Cancelled:
                        errMsgId = Resource.String.LoginStateCancelled;
                        break;
                    case LoginFailureReason.UnsupportedServerVersion:
                        // Chooses the known-version text only when arguments exist. For example,
                        // reason UnsupportedServerVersion with "3.1" puts that version into the
                        // message.
                        errMsgId = m_args == null || m_args.Length == 0 ? Resource.String.UnsupportedUnknownServerVersion : Resource.String.UnsupportedServerVersion;
                        break;
                    case LoginFailureReason.NetworkNotReachable:
                        errMsgId = Resource.String.LoginStateNetworkNotReachable;
                        break;
                    case LoginFailureReason.InvalidServerCertificate:
                        errMsgId = Resource.String.LoginStateInvalidServerCertificate;
                        break;
                    case LoginFailureReason.InvalidPort:
                        errMsgId = Resource.String.LoginStateInvalidPort;
                        break;
                }

                string message = Application.Context.GetString(errMsgId);

                // Any reason that comes with arguments is formatted, using the invariant culture
                // so that values do not follow the device locale.
                if (m_args != null && m_args.Length > 0)
                {
                    message = string.Format(CultureInfo.InvariantCulture, message, m_args);
                }

                return message;
            }
        }

        /// <summary>
        /// When no extra arguments are given, params yields an empty array, so m_args is empty
        /// rather than null and no formatting happens.
        /// </summary>
        public LoginStateError(LoginFailureReason reason, params object[] args)
            : base(LoginStateType.Error, loginInProgress: false, loggedIn: false)
        {
            m_reason = reason;
            m_args = args;
        }

        public LoginStateError(string message)
            : base(LoginStateType.Error, loginInProgress: false, loggedIn: false)
        {
            // The literal-message constructor records UnexpectedError as the reason and leaves
            // m_args null.
            m_reason = LoginFailureReason.UnexpectedError;
            m_message = message;
        }
    }
}
