/*
 * Maps a nullable bool to a view state: Visible only when a value is present and equals the
 * visible value (default true), so null always gives Gone.
 */
using Lantedor.Mobile.Core.Android.Mvvm;

using Android.Views;

namespace Lantedor.Sollarel.Android.Core
{
	public class NullableBooleanVisibilityConverter : IBindingConverter<bool?, ViewStates>
	{
		private bool m_visibleValue;

		public NullableBooleanVisibilityConverter()
		{
			m_visibleValue = true;
		}

		public NullableBooleanVisibilityConverter(bool visibleValue)
		{
			m_visibleValue = visibleValue;
		}

		public ViewStates Convert(bool? value)
		{
			return (value.HasValue && value.Value == m_visibleValue) ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
