/*
 * Maps a camera tile state type to a view visibility. Listed states hide the view, with Gone
 * unless another hiding state is given, and every other state is Visible.
 */
using System.Linq;
using Android.Views;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    public class CameraTileStateVisibilityNotConverter : IBindingConverter<CameraTileStateType, ViewStates>
    {
        private readonly ViewStates m_invisibleState;
        private readonly CameraTileStateType[] m_states;

        public CameraTileStateVisibilityNotConverter(params CameraTileStateType[] states)
            : this(ViewStates.Gone, states)
        {
        }

        public CameraTileStateVisibilityNotConverter(ViewStates invisibleState, params CameraTileStateType[] states)
        {
            m_invisibleState = invisibleState;
            m_states = states;
        }

        /// <summary>
        /// Membership is a linear scan; an empty list keeps the view Visible for every state.
        /// </summary>
        public ViewStates Convert(CameraTileStateType state)
        {
            if (m_states.Contains(state))
            {
                return m_invisibleState;
            }
            return ViewStates.Visible;
        }
    }
}
