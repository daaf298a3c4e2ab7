/*
 * Connects app call state to the Android AudioManager and routes speakerphone control through the
 * native call service. InCall switches the audio mode to InCall and NotInCall switches it back to
 * Normal. Speaker requests go to the native service, whose change notifications are re-raised as
 * SpeakerphoneStateChanged. IsSpeakerphoneOn reads AudioManager directly. Dispose removes the
 * subscription made in the constructor.
 */
using Android.Content;
using Android.Media;
using Lantedor.Mobile.Core.Platforms.Android.Services;

namespace Lantedor.Mobile.Core.Services;

internal class AudioCallModeManager : IAudioCallModeManager, IAppCallStateListener, ISpeakerphoneController, IDisposable
{
    private readonly AudioManager _audioManager;
    private readonly IAndroidNativeCallService _androidNativeCallService;

    public event EventHandler? SpeakerphoneStateChanged;

    public bool IsSpeakerphoneOn => _audioManager.SpeakerphoneOn;

    public AudioCallModeManager(IApplicationContextProvider applicationContextProvider,
                                IAndroidNativeCallService androidNativeCallService)
    {
        // The AudioManager is taken from the current Activity at construction, so an activity has
        // to exist when this class is created.
        _audioManager = (AudioManager)applicationContextProvider.Activity.GetSystemService(Context.AudioService);
        _androidNativeCallService = androidNativeCallService;
        _androidNativeCallService.SpeakerphoneStateChanged += OnSpeakerphoneStateChanged;
    }

    public void OnCallStateChanged(AppCallState callState, bool isUsingVideo)
    {
        // Any other state leaves the audio mode untouched, and isUsingVideo is not consulted.
        switch (callState)
        {
            case AppCallState.InCall:
                SetInCallMode(true);
                break;
            case AppCallState.NotInCall:
                SetInCallMode(false);
                break;
        }
    }

    public void SetSpeakerphone(bool speakerphoneOn)
    {
        // AudioManager is not changed here; the outcome comes back through the native service's
        // SpeakerphoneStateChanged event.
        _androidNativeCallService.RequestSpeakerUpdate(speakerphoneOn);
    }

    public void Dispose()
    {
        _androidNativeCallService.SpeakerphoneStateChanged -= OnSpeakerphoneStateChanged;
    }

    private void SetInCallMode(bool inCall)
    {
        _audioManager.Mode = inCall ? Mode.InCall : Mode.Normal;
    }

    private void OnSpeakerphoneStateChanged(bool isSpeakerphoneOn)
    {
        // The new state is not forwarded; listeners read IsSpeakerphoneOn to learn it.
        SpeakerphoneStateChanged?.Invoke(this, EventArgs.Empty);
    }
}
