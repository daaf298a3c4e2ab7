/*
 * Event payload carrying a single CameraTileStateType, fixed by the constructor so that handlers
 * cannot change it.
 */
using System;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class StateChangedEventArgs : EventArgs
    {
        public CameraTileStateType StateType { get; private set; }

        public StateChangedEventArgs(CameraTileStateType stateType)
        {
            StateType = stateType;
        }
    }
}
