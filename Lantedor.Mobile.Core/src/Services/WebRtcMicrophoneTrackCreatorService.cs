/*
 * Creates local WebRTC audio tracks once microphone permission is granted. Each call builds a new
 * audio source with empty constraints from the shared factory and an "audio0" track on it. It
 * returns both wrapped with an action that releases them.
 */
using Lantedor.Mobile.Core.Permissions;
using Lantedor.Mobile.Core.Services.WebRtc;
using Lantedor.Mobile.Core.WebRtc;
using Lantedor.Mobile.Maui.WebRTC.Android;
using MediaStreamTrackImpl = Lantedor.Mobile.Core.WebRtc.MediaStreamTrackImpl;

namespace Lantedor.Mobile.Core.Services;

public class WebRtcMicrophoneTrackCreatorService : IWebRtcMicrophoneTrackCreatorService
{
    private readonly IAndroidPeerConnectionFactoryProvider _peerConnectionFactoryProvider;
    private readonly IPermissionsService _permissionsService;

    public WebRtcMicrophoneTrackCreatorService(IAndroidPeerConnectionFactoryProvider peerConnectionFactoryProvider, IPermissionsService permissionsService)
    {
        _peerConnectionFactoryProvider = peerConnectionFactoryProvider;
        _permissionsService = permissionsService;
    }

    public async Task<IWebRtcDisposableTrack> CreateMicrophoneTrackAsync()
    {
        try
        {
            // A refused permission throws here and is rethrown unchanged, so no audio source is
            // created.
            await _permissionsService.GetPermission(Permission.Microphone)
                                     .ObtainPermissionOrThrowAsync();

            return CreateWebRtcDisposableTrack();
        }
        catch (System.Exception)
        {
            throw;
        }
    }

    private IWebRtcDisposableTrack CreateWebRtcDisposableTrack()
    {
        var factory = _peerConnectionFactoryProvider.PeerConnectionFactory;

        // A new source is made on every call; empty constraints leave audio settings at the
        // factory's defaults.
        var localAudioSource = factory.CreateAudioSource(new MediaConstraints());
        var localAudioTrack = factory.CreateAudioTrack("audio0", localAudioSource)!;

        return new WebRtcDisposableTrack(new MediaStreamTrackImpl(localAudioTrack), () =>
        {
            // The track is disabled and disposed before the source it depends on.
            localAudioTrack.SetEnabled(false);
            localAudioTrack.Dispose();
            localAudioSource.Dispose();
        });
    }
}
