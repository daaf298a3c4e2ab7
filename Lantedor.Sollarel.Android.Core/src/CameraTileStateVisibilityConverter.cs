/*
 * Maps a camera tile state type to an Android view visibility. Listed states make the view
 * visible, and all other states give a configured hidden value, which is Gone unless another is
 * passed.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

namespace Lantedor.Sollarel.Android.Core
{
    public class CameraTileStateVisibilityConverter : IBindingConverter<CameraTileStateType, ViewStates>
    {
        private readonly ViewStates m_invisibleState;
        
        private readonly CameraTileStateType[] m_states;
        
        public CameraTileStateVisibilityConverter(params CameraTileStateType[] states)
            : this(ViewStates.Gone, states)
        {
        }

        public CameraTileStateVisibilityConverter(ViewStates invisibleState, params CameraTileStateType[] states)
        {
            m_invisibleState = invisibleState;
            m_states = states;
        }

        /// <summary>
        /// Example: built with (Invisible, Streaming), Streaming gives Visible and Buffering gives
        /// Invisible, so the view keeps its layout space while hidden.
        /// </summary>
        public ViewStates Convert(CameraTileStateType state)
        {
            if (m_states.Contains(state))
            {
                return ViewStates.Visible;
            }
            
            return m_invisibleState;
        }
    }
}
