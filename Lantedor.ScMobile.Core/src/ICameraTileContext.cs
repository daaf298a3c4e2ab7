using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.ViewModels;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Camera tile context interface.
    /// This interface defines the methods that must be implemented by any class implementing ICameraTile.
    /// </summary>
    public interface ICameraTileContext
    {
        /// <summary>
        /// Gets the Camera entity with which this tile is currently streaming (null if none).
        /// </summary>
        Camera Camera { get; }

        /// <summary>
        /// Camera info returned by the server for the current camera, kept once SetPrivileges is
        /// called.
        /// </summary>
        CameraInfoCommandResult Privileges { get; }
        bool IsLive { get; }
        Uri StreamLocation { get; }
        /// <summary>
        /// ServerId and CameraTimeZoneId are settable so the caller can fill them in after
        /// connecting.
        /// </summary>
        string ServerId { get; set; }
        string CameraTimeZoneId { get; set; }

        /// <summary>
        /// Log identifier unique for this session
        /// </summary>
        Guid InstanceId { get; set; }

        /// <summary>
        /// Moves the tile to the given state; the error overloads below carry a failure reason or a
        /// message.
        /// </summary>
        void SetNextState(CameraTileStateType state);

        /// <summary>
        /// The args are format arguments for the message tied to the reason.
        /// </summary>
        void SetErrorState(CameraTileFailureReason reason, params object[] args);

        void SetErrorState(CameraTileFailureReason reason, string message, params object[] args);

        void SetErrorState(string message);

        /// <summary>
        /// Asks the server where the stream lives; the returned Uri is what GetStreamDecoder takes.
        /// </summary>
        Task<RestApiCommandResult<Uri>> GetStreamLocation();

        /// <summary>
        /// Builds a decoder for a location obtained from GetStreamLocation.
        /// </summary>
        Task<RestApiCommandResult<VideoStreamDecoder>> GetStreamDecoder(Uri streamLocation);

        StreamRequestParameters StreamRequestParameters { get; }

        Task<RestApiCommandResult<CameraInfoCommandResult>> GetCameraInfo(Guid cameraId);

        /// <summary>
        /// Attaches the decoder without a pre-bind step; the overload below also returns a success
        /// flag.
        /// </summary>
        void SetStreamDecoder(IVideoStreamDecoder decoder);

        /// <summary>
        /// Use this method to attach tile context to decoder prior stream started.
        /// </summary>
        bool SetStreamDecoder(IVideoStreamDecoder decoder, Action preBindAction);

        /// <summary>
        /// Stores the result of GetCameraInfo so Privileges can return it.
        /// </summary>
        void SetPrivileges(CameraInfoCommandResult privileges);

        /// <summary>
        /// Used by the VideoStreamDecoder so that the tile or any interested entity can access new frames.
        /// </summary>
        void RaiseNewFrame(VideoFrameData frame);
    }
}
