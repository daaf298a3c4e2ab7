namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Extension methods on the CameraTileStateType enum
    /// </summary>
    public static class CameraTileStateTypeExtensions
    {
        /// <summary>
        /// Determine if the state is an active state
        /// </summary>
        public static bool IsActiveState(this CameraTileStateType cameraTileStateType)
        {
            // None, Stopped and Error are the only inactive states; every other state counts as
            // active, including CameraOffline and EndReached.
            return cameraTileStateType != CameraTileStateType.None &&
                   cameraTileStateType != CameraTileStateType.Stopped &&
                   cameraTileStateType != CameraTileStateType.Error;
        }
    }
}
