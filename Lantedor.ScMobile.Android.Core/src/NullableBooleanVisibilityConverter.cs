using Lantedor.Mobile.Core.Android.Mvvm;
using Android.Views;
using System;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// converts the visible value to View.Visible; Null or any other value to View.Gone
    /// </summary>
    public class NullableBooleanVisibilityConverter : IBindingConverter<Boolean?, ViewStates>
    {
        public NullableBooleanVisibilityConverter()
        {
            m_visibleValue = true;
        }

        public NullableBooleanVisibilityConverter(bool visibleValue)
        {
            m_visibleValue = visibleValue;
        }

        public ViewStates Convert(Boolean? value)
        {
            // Null is always Gone, even when the visible value is false. For example, with visible
            // value false, false gives Visible and null gives Gone.
            return value.HasValue && value.Value == m_visibleValue ? ViewStates.Visible : ViewStates.Gone;
        }

        private bool m_visibleValue;
    }
}
