/*
 * Classifies tile states for callers: None, Stopped and Error are inactive and every other value
 * counts as active.
 */
namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public static class CameraTileStateTypeExtensions
    {
        public static bool IsActiveState(this CameraTileStateType cameraTileStateType)
        {
            // Any value not named here, including one added to the enum later, reports active.
            if (cameraTileStateType == CameraTileStateType.None ||
                cameraTileStateType == CameraTileStateType.Stopped ||
                cameraTileStateType == CameraTileStateType.Error)
            {
                return false;
            }

            return true;
        }
    }
}
