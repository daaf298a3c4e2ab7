/*
 * Lists camera tile states with explicit values from 0 to 11, plus alias names mapped onto those
 * values.
 */
namespace Lantedor.ScMobile.Core
{
    public enum CameraTileStateType
    {
        None = 0,
        Contacting = 1, 
        Starting = 2,
        Buffering = 3,
        Streaming = 4,
        CameraOffline = 5,        
        ConnectedWaiting = 6, 
        NoVideo = 7,
        CameraBlocked = 8,
        EndReached = 9,
        Stopped = 10,
        Error = 11,     
        // Names Lantedor.ScMobile.Android.Core uses for the same states.
        StreamStarted = Streaming, Playing = Streaming, PlaybackFeedReady = Streaming, DisplayingStream = Streaming, VideoStateGranted = Streaming,
        /// <summary>
        /// Disconnected here and Inactive below both equal None, so they cannot be told apart from
        /// None by value; the same holds for every alias and its target, such as the five names for
        /// Streaming.
        /// </summary>
        InitialisingPlayback = Contacting, StartingVideo = Starting, Disconnected = None, InitializingStream = Starting, FirstStart = ConnectedWaiting,
        Standby = CameraOffline, Paused = Stopped, StopButCamAvailable = Stopped, Blocked = CameraBlocked, NoVideoAvailable = NoVideo, VideoUnavailable = NoVideo,
        ArchiveDoesNotExit = NoVideo, EndOfStreamReached = EndReached, Inactive = None,
    }
}
