using System;
using System.Linq;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    public class CameraTileStateEnableConverter : IBindingConverter<CameraTileStateType, bool>
    {
        private readonly bool m_enableOnTileState;
        private readonly CameraTileStateType[] m_tileStates;

        /// <summary>
        /// An empty state list is rejected, so the converter always has at least one state that
        /// yields the configured flag.
        /// </summary>
        public CameraTileStateEnableConverter(bool enableOnTileState, params CameraTileStateType[] tileStates)
        {
            if (tileStates == null)
            {
                throw new ArgumentNullException("tileStates");
            }

            if (tileStates.Length == 0)
            {
                throw new ArgumentException("tileStates");
            }

            m_enableOnTileState = enableOnTileState;
            m_tileStates = tileStates;
        }

        /// <summary>
        /// States in the list give enableOnTileState and every other state gives its inverse. For
        /// example, (false, Error) disables only on Error.
        /// </summary>
        public bool Convert(CameraTileStateType state)
        {
            if (m_tileStates.Contains(state))
            {
                return m_enableOnTileState;
            }

            return !m_enableOnTileState;
        }
    }
}
