/*
 * Idle login state, not in progress and not logged in; a login request moves the context to
 * Pending, and Instance lazily creates one shared object on first access.
 */
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Android.Core
{
    public class LoginStateNone : LoginStateBase
    {
        private static LoginStateNone m_instance;

        public static LoginStateNone Instance
        {
            get { return m_instance ?? (m_instance = new LoginStateNone()); }
        }

        public LoginStateNone()
            : base(LoginStateType.None, false, false)
        {
        }

        public override async Task OnLogin(ILoginContext context)
        {
            context.SetNextState(LoginStateType.Pending);
        }
    }
}
