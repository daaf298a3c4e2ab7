/*
 * Binding converter that shows a view only for the listed login state types. For example, when
 * built with Error and InsecureLoginConfirmation, an Error state gives Visible and None gives
 * Gone. An empty list always gives Gone.
 */
using Android.Views;

using Lantedor.Mobile.Core.Android.Mvvm;

using System.Linq;

namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStateVisibilityConverter : IBindingConverter<LoginStateBase, ViewStates>
    {
        private readonly LoginStateType[] m_visibleStates;

        public LoginStateVisibilityConverter(params LoginStateType[] visibleStates)
        {
            m_visibleStates = visibleStates;
        }

        public ViewStates Convert(LoginStateBase value)
        {
            if (m_visibleStates.Contains(value.StateType))
            {
                return ViewStates.Visible;
            }

            return ViewStates.Gone;
        }
    }
}
