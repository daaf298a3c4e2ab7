/*
 * Async binding converter that turns a DateTime into UTC by passing it to the shared
 * TimeZoneHelper's ConvertToUtcAsync, which holds all the conversion rules.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.Sollarel.Android.Core
{
	public class LocalToUtcConverter : IBindingConverterAsync<DateTime, DateTime>
	{
		private readonly TimeZoneHelper m_tzHelper;

		public LocalToUtcConverter(TimeZoneHelper tzHelper)
		{
			m_tzHelper = tzHelper;
		}

		public Task<DateTime> ConvertAsync(DateTime source)
		{
			return m_tzHelper.ConvertToUtcAsync(source);
		}
	}
}
