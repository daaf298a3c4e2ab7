/*
 * Maps a pair of bools to an Android view state for two-source bindings, with a separate visible
 * value for each source, both true by default.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using Android.Views;

namespace Lantedor.Sollarel.Android.Core
{
	public class BooleanVisibilityConverter2 : IBindingConverter2<bool, bool, ViewStates>
	{
		private bool m_visibleValue1;
		private bool m_visibleValue2;

		public BooleanVisibilityConverter2()
		{
			m_visibleValue1 = true;
			m_visibleValue2 = true;
		}

		public BooleanVisibilityConverter2(bool visibleValue1, bool visibleValue2)
		{
			m_visibleValue1 = visibleValue1;
			m_visibleValue2 = visibleValue2;
		}

		public ViewStates Convert(bool source1, bool source2)
		{
			// Both sources must match, so with the defaults (true, false) gives Gone.
			return (source1 == m_visibleValue1 && source2 == m_visibleValue2) ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
