using System.Threading.Tasks;
using Lantedor.ScMobile.Core;
using Lantedor.Mobile.Core.Android.Mvvm;

namespace Lantedor.Sollarel.Android.Core
{
    public class UtcToLocalLongTimeConverter : IBindingConverterAsync<System.DateTime, string>
    {
        readonly TimeZoneHelper m_tzHelper;

        public UtcToLocalLongTimeConverter(TimeZoneHelper tzHelper)
        {
            m_tzHelper = tzHelper;
        }

        public Task<string> ConvertAsync(System.DateTime source)
        {
            // The continuation runs for every outcome of the conversion, so fault and cancellation
            // are both handled here.
            return m_tzHelper.ConvertToEntityLocalAsync(source).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Rethrown so the returned task also faults, with the helper's error kept as
                    // the inner exception.
                    throw new System.Exception("Time zone helper thrown exception", t.Exception);
                }

                if (t.IsCanceled)
                {
                    // A cancelled conversion shows empty text instead of faulting the binding.
                    return string.Empty;
                }

                return DateTimeFormat.ToLongTime(t.Result);
            });
        }
    }

    /// <summary>
    /// Same flow as the long-time converter, but formatted as a short date.
    /// </summary>
    class UtcToLocalShortDateConverter : IBindingConverterAsync<System.DateTime, string>
    {
        readonly TimeZoneHelper m_tzHelper;

        public UtcToLocalShortDateConverter(TimeZoneHelper tzHelper)
        {
            m_tzHelper = tzHelper;
        }

        public Task<string> ConvertAsync(System.DateTime source)
        {
            return m_tzHelper.ConvertToEntityLocalAsync(source).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw new System.Exception("Time zone helper thrown exception", t.Exception);
                }

                if (t.IsCanceled)
                {
                    return string.Empty;
                }

                return DateTimeFormat.ToShortDate(t.Result);
            });
        }
    }
}
