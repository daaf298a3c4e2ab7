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
    }
}
