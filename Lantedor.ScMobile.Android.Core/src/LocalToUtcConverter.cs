/*
 * A binding converter that turns a local DateTime into UTC asynchronously, by delegating to the
 * time zone helper passed to its constructor.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Android.Core
{
    public class LocalToUtcConverter : IBindingConverterAsync<DateTime, DateTime>
    {
        readonly TimeZoneHelper m_tzHelper;

        public LocalToUtcConverter(TimeZoneHelper tzHelper)
        {
            m_tzHelper = tzHelper;
        }

        /// <summary>
        /// Returns the helper's task directly, so any fault or cancellation reaches the binding
        /// unchanged.
        /// </summary>
        public Task<DateTime> ConvertAsync(DateTime source)
        {
            return m_tzHelper.ConvertToUtcAsync(source);
        }
    }
}
