namespace Lantedor.ScMobile.Core.Tracking
{
    /// <summary>
    /// This enum specifies the different completion type of Monitoring Tasks.
    /// </summary>
    public enum TaskCompletionType
    {
        /// <summary>
        /// Specify operation was successful.
        /// </summary>
        Success = 0x00,

        /// <summary>
        /// Specify operation was a failure.
        /// </summary>
        Failure = 0x01,

        /// <summary>
        /// Specify the operation has been cancelled by the user.
        /// </summary>
        Cancelled = 0x02,
        Error = Failure,
    }
}
