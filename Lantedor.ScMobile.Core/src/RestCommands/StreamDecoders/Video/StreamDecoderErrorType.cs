namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    /// <summary>
    /// Container for the different errors types related to the VideoStreamDecoder class
    /// </summary>
    public enum StreamDecoderErrorType
    {
        /// <summary>
        /// Causes passed with the Error event of a decoder.
        /// </summary>
        Unknown,
        ServerError,
        /// <summary>
        /// NoBoundaryDetected corresponds to DoorTileFailureReason.NoBoundary.
        /// </summary>
        NoBoundaryDetected,
        LostConnectionToServer,
        TimeoutError
    }
}
