/*
 * Shows a view only while the login state's type is one of the types given to the constructor; an
 * empty list hides the view for every state.
 */
using System.Linq;
using Android.Views;
using Lantedor.Mobile.Core.Android.Mvvm;

namespace Lantedor.Sollarel.Android.Core
{
	public class LoginStateVisibilityConverter : IBindingConverter<LoginStateBase, ViewStates>
	{
		private LoginStateType[] m_visibleStates;

		public LoginStateVisibilityConverter(params LoginStateType[] visibleStates)
		{
			m_visibleStates = visibleStates;
		}

		public ViewStates Convert(LoginStateBase value)
		{
			return (m_visibleStates.Contains(value.StateType)) ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
