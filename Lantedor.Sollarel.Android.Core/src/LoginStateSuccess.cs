/*
 * Logged-in state whose OnLogin is the base no-op; Instance lazily creates one object and reuses
 * it.
 */
namespace Lantedor.Sollarel.Android.Core
{
    public class LoginStateSuccess : LoginStateBase
    {
        private static LoginStateSuccess m_instance;

        public static LoginStateSuccess Instance
        {
            get { return m_instance ?? (m_instance = new LoginStateSuccess()); }
        }

        public LoginStateSuccess()
            : base(LoginStateType.Success, false, true)
        {
        }
    }
}
