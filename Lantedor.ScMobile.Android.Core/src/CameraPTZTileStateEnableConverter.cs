using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// A PTZ control is enabled by the tile state (as CameraTileStateEnableConverter) and only when
    /// the user holds the basic PTZ privilege.
    /// </summary>
    public class CameraPTZTileStateEnableConverter : IBindingConverter2<CameraTileStateType, bool, bool>
    {
        private readonly CameraTileStateEnableConverter m_stateConverter;

        public CameraPTZTileStateEnableConverter(bool enableOnTileState, params CameraTileStateType[] tileStates)
        {
            m_stateConverter = new CameraTileStateEnableConverter(enableOnTileState, tileStates);
        }

        public bool Convert(CameraTileStateType state, bool ptzPrivilegeGranted)
        {
            return ptzPrivilegeGranted && m_stateConverter.Convert(state);
        }
    }
}
