namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// The byte underlying type keeps each value in one byte; Unknown uses 255, the largest value a
    /// byte can hold, apart from the codes 0 to 8.
    /// </summary>
    public enum ApplePushErrorResponseStatus : byte
    {
        /// <summary>
        /// No errors encountered.
        /// </summary>
        NoErrorsEncountered = 0,

        /// <summary>
        /// Processing error.
        /// </summary>
        ProcessingError = 1,

        /// <summary>
        /// Missing device token.
        /// </summary>
        MissingDeviceToken = 2,

        /// <summary>
        /// Missing topic.
        /// </summary>
        MissingTopic = 3,

        /// <summary>
        /// Missing payload.
        /// </summary>
        MissingPayload = 4,

        /// <summary>
        /// Invalid token size.
        /// </summary>
        InvalidTokenSize = 5,

        /// <summary>
        /// Invalid topic size.
        /// </summary>
        InvalidTopicSize = 6,

        /// <summary>
        /// Invalid payload size.
        /// </summary>
        InvalidPayloadSize = 7,

        /// <summary>
        /// Invalid token.
        /// </summary>
        InvalidToken = 8,

        /// <summary>
        /// None (unknown).
        /// </summary>
        Unknown = 255,
    }
}
