/*
 * Performs asynchronous initialization of the telephony system.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.WebRtc
{
    public interface ITelephonySystemInitializer
    {
        Task InitializeAsync();
    }
}
