/*
 * Registers a WebRTC phone line and reports the outcome as a bool, either on demand or only when
 * not yet registered. It also exposes the line's Android PhoneAccountHandle, directly or inside a
 * Bundle.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Telecom;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IWebRtcPhoneLineService
    {
        bool IsPhoneLineRegistered { get; }
        Task<bool> EnsurePhoneLineRegistrationAsync();

        Task<bool> RegisterPhoneLineAsync();

        Bundle GetPhoneAccountHandleBundle();
        PhoneAccountHandle GetPhoneAccountHandle();
    }
}
