namespace Lantedor.Mobile.Core.Services;

public interface IAudioCallModeManager
{
    bool IsSpeakerphoneOn { get; }

    void SetSpeakerphone(bool speakerphoneOn);
}

public interface INativeAntiDebuggingService
{
    bool IsAntiDebuggingProtectionIntact();
}

public interface IBrowserServiceImplementation
{
    Task OpenUriAsync(Uri uri);
}
