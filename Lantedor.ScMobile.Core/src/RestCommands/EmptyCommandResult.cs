namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// A result with no data.
    /// </summary>
    public class EmptyCommandResult
    {
        /// <summary>
        /// The private constructor keeps SharedInstance as the only instance, so callers can
        /// compare by reference.
        /// </summary>
        private EmptyCommandResult()
        {
        }

        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static readonly EmptyCommandResult SharedInstance = new EmptyCommandResult();
    }
}
