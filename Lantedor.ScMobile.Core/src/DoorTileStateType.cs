namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Container type for the door tile states
    /// </summary>
    public enum DoorTileStateType
    {
        /// <summary>
        /// Numeric values are explicit, so reordering members does not change stored or compared
        /// values.
        /// </summary>
        None = 0,
        Starting = 1,
        Streaming = 2,
        Stopped = 3,
        Error = 4
    }
}
