namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    /// <summary>
    /// Container type for the different states of the Stream Decoder.
    /// </summary>
    public enum StreamDecoderState
    {
        /// <summary>
        /// None is the state before Start is called.
        /// </summary>
        None,
        Started,
        Closed,
        Error
    }
}
