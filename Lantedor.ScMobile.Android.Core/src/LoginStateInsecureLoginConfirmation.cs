/*
 * Confirmation step reached after an SSL connection failed but a plain link worked. If the context
 * agrees to continue insecurely, login retries from ContactingServer; otherwise it returns to the
 * idle None state.
 */
namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStateInsecureLoginConfirmation : LoginStateBase
    {
        private static LoginStateInsecureLoginConfirmation m_instance;
        public static LoginStateInsecureLoginConfirmation Instance => m_instance ?? (m_instance = new LoginStateInsecureLoginConfirmation());

        public LoginStateInsecureLoginConfirmation()
            : base(LoginStateType.InsecureLoginConfirmation, loginInProgress: true, loggedIn: false)
        {
        }

        public override async System.Threading.Tasks.Task OnLogin(ILoginContext context)
        {
            if (context.ContinueWithInsecureLogin())
            {
                context.SetNextState(LoginStateType.ContactingServer);
            }
            else
            {
                context.SetNextState(LoginStateType.None);
            }
        }
    }
}
