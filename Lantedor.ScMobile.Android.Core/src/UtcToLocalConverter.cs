/*
 * A binding converter that turns a UTC DateTime into the entity's local time through the supplied
 * time zone helper.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Converter for DateTime
    /// </summary>
    public class UtcToLocalConverter : IBindingConverterAsync<DateTime, DateTime>
    {
        readonly TimeZoneHelper m_tzHelper;

        public UtcToLocalConverter(TimeZoneHelper tzHelper)
        {
            m_tzHelper = tzHelper;
        }

        /// <summary>
        /// Waits on the same asynchronous conversion by reading Result, so it blocks the calling
        /// thread until the helper finishes.
        /// </summary>
        public DateTime Convert(DateTime utc)
        {
            return m_tzHelper.ConvertToEntityLocalAsync(utc).Result;
        }

        public Task<DateTime> ConvertAsync(DateTime source)
        {
            return m_tzHelper.ConvertToEntityLocalAsync(source);
        }
    }
}
