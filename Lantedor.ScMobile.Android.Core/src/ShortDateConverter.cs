/*
 * A binding converter that formats a DateTime as a short date string through DateTimeFormat,
 * without converting its time zone.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using System;

namespace Lantedor.ScMobile.Android.Core
{
    public class ShortDateConverter : IBindingConverter<DateTime, String>
    {
        public String Convert(DateTime source)
        {
            return DateTimeFormat.ToShortDate(source);
        }
    }
}
