/*
 * Final login state that marks the user as logged in. It keeps the base OnLogin, so running login
 * here sets no next state.
 */
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStateSuccess : LoginStateBase
    {
        private static LoginStateSuccess m_instance;
        public static LoginStateSuccess Instance => m_instance ?? (m_instance = new LoginStateSuccess());

        public LoginStateSuccess()
            : base(LoginStateType.Success, loginInProgress: false, loggedIn: true)
        {
        }
    }
}
