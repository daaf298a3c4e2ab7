namespace Lantedor.ScMobile.Core.Entities
{
    /// <summary>
    /// This enum specifies the visibility of the task.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Specifies a private task.
        /// </summary>
        Private = 0,

        /// <summary>
        /// Specifies a public task.
        /// </summary>
        Public = 1,
    }
}
