using System;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Event args containing a <see cref="CameraTileStateType"/>.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// <see cref="CameraTileStateType"/> attrbute of the event.
        /// </summary>
        public CameraTileStateType StateType { get; private set; }
        /// <summary>
        /// Initializes a new instance of type <see cref="StateChangedEventArgs"/>.
        /// </summary>
        /// <param name="stateType"></param>
        public StateChangedEventArgs(CameraTileStateType stateType)
        {
            StateType = stateType;
        }
    }
}
