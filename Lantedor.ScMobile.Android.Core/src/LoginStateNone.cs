/*
 * Idle login state with no progress or error text. Running login from here just moves to Pending,
 * which starts the validation chain.
 */
namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStateNone : LoginStateBase
    {
        private static LoginStateNone m_instance;
        public static LoginStateNone Instance => m_instance ?? (m_instance = new LoginStateNone());

        public LoginStateNone()
            : base(LoginStateType.None, loginInProgress: false, loggedIn: false)
        {
        }

        public override async System.Threading.Tasks.Task OnLogin(ILoginContext context)
        {
            context.SetNextState(LoginStateType.Pending);
        }
    }
}
