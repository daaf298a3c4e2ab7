namespace Lantedor.ScMobile.Core.RestApi
{
    /// <summary>
    /// Define capabilities that need to be checked again a server before calling specific rest api endpoints.
    /// </summary>
    public enum ServerApiCapabilities
    {
        /// <summary>
        /// Values start at one, so zero is never a valid capability.
        /// </summary>
        CameraPlaybackSequencesQuery = 1,
        BookmarksQuery = 2,
        MotionEventsQuery = 3,
        TimezoneInfoQuery = 4,
        /// <summary>
        /// Servers lacking a capability must not be sent the matching request.
        /// </summary>
        ResolutionQuery = 5,
        DoorInfoQuery = 6,
        IrisFocusPTZQueries = 7,
        MonitoringTasksQueries = 8
    }
}
