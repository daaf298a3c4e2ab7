namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    /// <summary>
    /// State of the player (Not used: None, FullScreenMode).  Keys for the dictionnary ScMobileConstants.PlayerStateStrings.
    /// </summary>
    public enum PlayerState
    {
        /// <summary>
        /// Used as dictionary keys, so renaming a member breaks the lookup.
        /// </summary>
        Starting,
        ConnectedWaitingForVideo,
        Streaming,
        Closed,
        Error,
        NoVideoSequenceAvailable,
        Buffering,
        /// <summary>
        /// EndReached is reported separately from Closed, which fires only when the video did not
        /// finish.
        /// </summary>
        EndReached
    }
}
