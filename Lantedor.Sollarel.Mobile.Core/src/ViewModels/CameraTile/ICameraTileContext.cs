/*
 * Context that camera tile states work through. It exposes the camera, the live flag, the stream
 * location and request parameters. States move on with SetNextState or fail with SetErrorState.
 * GetStreamDecoder takes a URI such as the one GetStreamLocation returns, and SetStreamDecoder
 * binds a decoder; the overload that takes an action to run before binding returns a bool. Frames
 * go out through RaiseNewFrame. The playback variant adds buffering progress and skipped-sequence
 * events.
 */
namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    using System;
    using System.Threading.Tasks;
    using Lantedor.Mobile.Core.RestApi;
    using Lantedor.ScMobile.Core.Entities;
    using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
    using States;

    public interface ICameraTileContext
    {
        Camera Camera { get; }

        bool IsLive { get; }

        Uri StreamLocation { get; }

        string ServerId { get; set; }

        string CameraTimeZoneId { get; set; }

        Guid InstanceId { get; set; }

        void SetNextState(CameraTileStateType state);

        void SetErrorState(CameraTileFailureReason reason, params object[] args);

        void SetErrorState(CameraTileFailureReason reason, string message, params object[] args);

        void SetErrorState(string message);

        Task<RestApiCommandResult<Uri>> GetStreamLocation();

        Task<RestApiCommandResult<VideoStreamDecoder>> GetStreamDecoder(Uri streamLocation);

        void SetStreamDecoder(IVideoStreamDecoder decoder);

        bool SetStreamDecoder(IVideoStreamDecoder decoder, Action preBindAction);

        void RaiseNewFrame(VideoFrameData frame);

        StreamRequestParameters StreamRequestParameters { get; }
    }

    public interface IPlaybackCameraTileContext : ICameraTileContext
    {
        void RaiseBufferingProgress(int progress);

        void RaiseVideoSequenceSkipped(bool fromSeek);
    }
}
