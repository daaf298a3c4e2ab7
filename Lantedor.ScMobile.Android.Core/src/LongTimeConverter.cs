/*
 * A binding converter that formats a DateTime as a long time string through DateTimeFormat, with
 * no time zone change.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using System;

namespace Lantedor.ScMobile.Android.Core
{
    public class LongTimeConverter : IBindingConverter<DateTime, String>
    {
        public String Convert(DateTime source)
        {
            return DateTimeFormat.ToLongTime(source);
        }
    }
}
