/*
 * Gives user feedback by playing the default notification sound through RingtoneManager with the
 * application context, or by vibrating through MAUI's Vibration API.
 */
using Android.Media;
using Microsoft.Maui.Devices;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc/>
internal sealed class DeviceFeedbackService : IDeviceFeedbackService
{
    private readonly IApplicationContextProvider _applicationContextProvider;

    public DeviceFeedbackService(IApplicationContextProvider applicationContextProvider)
    {
        _applicationContextProvider = applicationContextProvider;
    }

    /// <inheritdoc/>
    public void PlaySystemSound()
    {
        Android.Net.Uri? soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
        Ringtone? ringtone = RingtoneManager.GetRingtone(_applicationContextProvider.ApplicationContext, soundUri);
        // A new Ringtone is created on every call and started without being kept.
        ringtone!.Play();
    }

    /// <inheritdoc/>
    public void Vibrate() => Vibration.Vibrate();
}
