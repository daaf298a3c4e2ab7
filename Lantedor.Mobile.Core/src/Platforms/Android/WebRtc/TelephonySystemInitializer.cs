/*
 * On Android, asks the WebRTC phone-line service to ensure its line registration during telephony
 * startup. Any exception is logged rather than rethrown, so InitializeAsync completes normally
 * even when registration fails.
 */
namespace Lantedor.Mobile.Core.Platforms.Android.WebRtc;

using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.WebRtc;
using Microsoft.Extensions.Logging;

internal class TelephonySystemInitializer : ITelephonySystemInitializer
{
    private readonly IWebRtcPhoneLineService _webRtcPhoneLineService;
    private readonly ILogger _logger;

    public TelephonySystemInitializer(IWebRtcPhoneLineService webRtcPhoneLineService, ILogger<TelephonySystemInitializer> logger)
    {
        _webRtcPhoneLineService = webRtcPhoneLineService;
        _logger = logger;
    }

    public async Task InitializeAsync()
    {
        try
        {
            await _webRtcPhoneLineService?.EnsurePhoneLineRegistrationAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, message: "An error has occur while ensuring phone line registration.");
        }
    }
}
