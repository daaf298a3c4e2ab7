/*
 * In-progress state that runs the view model's login and chooses Success or an error from the
 * result.
 */
using System.Threading.Tasks;

using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    public class LoginStatePending : LoginStateBase
    {
        private static LoginStatePending m_instance;

        public static LoginStatePending Instance
        {
            get { return m_instance ?? (m_instance = new LoginStatePending()); }
        }

        /// <summary>
        /// Read from the white-label strings once in the constructor, so the shared Instance keeps
        /// the text it read on first access.
        /// </summary>
        public override string ProgressMessage { get; }

        public LoginStatePending()
            : base(LoginStateType.Pending, true, false)
        {
            var whitelabel = DependencyResolver.Container.Resolve<IWhiteLabelProvider>();
            ProgressMessage = whitelabel.Strings.LoginStateContacting;
        }

        public override async Task OnLogin(ILoginContext context)
        {
            SollarelLoginResult loginResult = await context.ViewModel.LoginAsync();

            if (!loginResult.Succeeded)
            {
                HandleRestApiError(loginResult, context);
            }
            else if (loginResult.UserRole == SollarelUserRole.Undefined)
            {
                // A login that succeeds but reports an Undefined role is still treated as a
                // failure.
                context.SetErrorState(LoginFailureReason.UnsupportedUserRole);
            }
            else
            {
                // The role is stored on the context before switching to Success.
                context.UserRole = loginResult.UserRole;
                context.SetNextState(LoginStateType.Success);
            }
        }
    }
}
