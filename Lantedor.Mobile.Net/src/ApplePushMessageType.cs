namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// Defines the type of the Apple push messages
    /// </summary>
    public enum ApplePushMessageType
    {
        /// <summary>
        /// Legacy push message formatted according to the device OS being able to receive the message
        /// </summary>
        Simple,

        /// <summary>
        /// Notification which can be associated to a sequential identifier.
        /// </summary>
        Enhanced
    }
}
