using Lantedor.Mobile.Core.Android.Mvvm;

using Android.Views;

namespace Lantedor.ScMobile.Android.Core
{
	public class BooleanVisibilityConverter : IBindingConverter<bool, ViewStates>
	{
		private bool m_visibleValue;

		/// <summary>
		/// By default, true shows the view.
		/// </summary>
		public BooleanVisibilityConverter()
		{
			m_visibleValue = true;
		}

		public BooleanVisibilityConverter(bool visibleValue)
		{
			m_visibleValue = visibleValue;
		}

		public ViewStates Convert(bool value)
		{
			// Any value other than m_visibleValue gives Gone, not Invisible, so the view takes no
			// layout space.
			return (value == m_visibleValue) ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
