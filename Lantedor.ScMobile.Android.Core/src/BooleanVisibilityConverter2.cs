/*
 * Turns a pair of booleans into a view visibility. The result is Visible only when both inputs
 * equal their configured expected values, and Gone in every other case.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using Android.Views;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// converts true to View.Visible, false to View.Gone
    /// </summary>
    public class BooleanVisibilityConverter2 : IBindingConverter2<bool,bool, ViewStates>
    {
        /// <summary>
        /// Expects both inputs to be true, so (true, true) gives Visible and (true, false) gives
        /// Gone.
        /// </summary>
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
            return (source1 == m_visibleValue1 && source2 == m_visibleValue2) ? ViewStates.Visible : ViewStates.Gone;
        }

        private bool m_visibleValue1;
        private bool m_visibleValue2;
    }
}
