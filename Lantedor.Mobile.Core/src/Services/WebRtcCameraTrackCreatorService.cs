/*
 * Creates local WebRTC video tracks from Camera2 devices and reports whether a front or back
 * camera exists. Creating a track first obtains camera permission. It then picks the first camera
 * facing the requested side and starts a capturer feeding a video source from the shared peer
 * connection factory. The video track is wrapped with an action that tears all of this down. The
 * capturer uses a SurfaceTextureHelper on the shared EGL context.
 */
using Android.App;
using Android.Content;
using Lantedor.Mobile.Core.Permissions;
using Lantedor.Mobile.Core.Services.WebRtc;
using Lantedor.Mobile.Maui.WebRTC.Android;
using Java.Lang;

namespace Lantedor.Mobile.Core.Services;

public class WebRtcCameraTrackCreatorService : IWebRtcCameraTrackCreatorService
{
    private readonly IApplicationContextProvider _applicationContextProvider;
    private readonly IAndroidPeerConnectionFactoryProvider _peerConnectionFactoryProvider;
    private readonly IEglBaseProvider _eglBaseProvider;
    private readonly IPermissionsService _permissionsService;

    public WebRtcCameraTrackCreatorService(IApplicationContextProvider applicationContextProvider,
                                           IEglBaseProvider eglBaseProvider,
                                           IAndroidPeerConnectionFactoryProvider peerConnectionFactoryProvider,
                                           IPermissionsService permissionsService)
    {
        _applicationContextProvider = applicationContextProvider;
        _eglBaseProvider = eglBaseProvider;
        _peerConnectionFactoryProvider = peerConnectionFactoryProvider;
        _permissionsService = permissionsService;
    }

    public async Task<IWebRtcDisposableTrack> CreateWebRtcTrackAsync(CameraSide cameraSide)
    {
        try
        {
            // A refused permission throws here, and the catch below rethrows it unchanged, so no
            // capturer is created.
            await _permissionsService.GetPermission(Permission.Camera)
                                     .ObtainPermissionOrThrowAsync();

            return CreateWebRtcDisposableTrack(cameraSide);
        }
        catch (System.Exception)
        {
            throw;
        }
    }

    public bool CanProvideFrontCameraTrack()
    {
        var enumerator = new Camera2Enumerator(_applicationContextProvider.ApplicationContext);
        var deviceNames = enumerator.GetDeviceNames();
        // Null when no device is front facing, which makes the method return false.
        var deviceName = deviceNames.FirstOrDefault(dn => enumerator.IsFrontFacing(dn));
        return !string.IsNullOrEmpty(deviceName);
    }

    public bool CanProvideBackCameraTrack()
    {
        var enumerator = new Camera2Enumerator(_applicationContextProvider.ApplicationContext);
        var deviceNames = enumerator.GetDeviceNames();
        var deviceName = deviceNames.FirstOrDefault(dn => enumerator.IsBackFacing(dn));

        return !string.IsNullOrEmpty(deviceName);
    }

    private ICameraVideoCapturer GetCameraVideoCapturer(CameraSide cameraSide)
    {
        var enumerator = new Camera2Enumerator(_applicationContextProvider.ApplicationContext);

        var deviceNames = enumerator.GetDeviceNames();

        // First throws InvalidOperationException when no camera faces that side, so callers can
        // check CanProvideFrontCameraTrack or CanProvideBackCameraTrack beforehand; any other
        // CameraSide throws NotImplementedException.
        var deviceName = cameraSide switch
        {
            CameraSide.Front => deviceNames.First(dn => enumerator.IsFrontFacing(dn)),
            CameraSide.Back => deviceNames.First(dn => enumerator.IsBackFacing(dn)),
            _ => throw new System.NotImplementedException(),
        };

        // No camera events handler is passed.
        return enumerator.CreateCapturer(deviceName, null)!;
    }

    private IWebRtcDisposableTrack CreateWebRtcDisposableTrack(CameraSide camSide)
    {
        var videoCapturer = GetCameraVideoCapturer(camSide);
        var factory = _peerConnectionFactoryProvider.PeerConnectionFactory;

        var localVideoSource = factory.CreateVideoSource(false)!;

        // The helper is named after the current Java thread and shares the EGL context the
        // factory's codecs use.
        var surfaceTextureHelper = SurfaceTextureHelper.Create(Java.Lang.Thread.CurrentThread().Name!, _eglBaseProvider.EglBase.EglBaseContext);
        // The capturer must be initialized with the helper and the source's observer before
        // StartCapture, so frames have somewhere to go.
        videoCapturer.Initialize(surfaceTextureHelper, _applicationContextProvider.ApplicationContext, localVideoSource.CapturerObserver);

        // Requests 640 by 480 at 30 frames per second.
        videoCapturer.StartCapture(640, 480, 30);

        // Every track gets the id "video0".
        VideoTrack localVideoTrack = factory.CreateVideoTrack("video0", localVideoSource)!;

        return new WebRtcDisposableTrack(new Core.WebRtc.MediaStreamTrackImpl(localVideoTrack),
            () =>
            {
                // Teardown disables and releases the track first, stops the capturer before
                // disposing it, and only then disposes the texture helper and the source that
                // received its frames.
                localVideoTrack.SetEnabled(false);
                localVideoTrack.Dispose();
                videoCapturer.StopCapture();
                videoCapturer.Dispose();
                surfaceTextureHelper.Dispose();
                localVideoSource.Dispose();
            });
    }
}
