/*
 * Converts UTC times to the entity's local time through the shared TimeZoneHelper, either
 * asynchronously or through a synchronous Convert that blocks on the same task's Result.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.Sollarel.Android.Core
{
	public class UtcToLocalConverter : IBindingConverterAsync<DateTime, DateTime>
	{
		private readonly TimeZoneHelper m_tzHelper;

		public UtcToLocalConverter(TimeZoneHelper tzHelper)
		{
			m_tzHelper = tzHelper;
		}

		public DateTime Convert(DateTime utc)
		{
			var resultTask = m_tzHelper.ConvertToEntityLocalAsync(utc);
			return resultTask.Result;
		}

		public Task<DateTime> ConvertAsync(DateTime source)
		{
			return m_tzHelper.ConvertToEntityLocalAsync(source);
		}
	}
}
