namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Source a caller asks for when getting a photo; REMOVE sits alongside the sources rather than
    /// being one.
    /// </summary>
    public enum CaptureMethod
    {
        /// <summary>
        /// Open library with multiple selection instead of the simppgaller
        /// </summary>
        LIBRARY,

        /// <summary>
        /// Take a pricture using the camera
        /// </summary>
        CAMERA,

        /// <summary>
        /// Let's the user select which option
        /// </summary>
        CHOICE,

        /// <summary>
        /// Remove photo
        /// </summary>
        REMOVE
    }
}
