using System.Linq;
using Android.Views;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// The error layout of a tile shows in the listed (error) states, and whenever memory is low.
    /// </summary>
    public class CameraTileStateAndLowMemoryVisibilityConverter : IBindingConverter2<CameraTileStateType, bool, ViewStates>
    {
        private readonly CameraTileStateType[] m_states;

        public CameraTileStateAndLowMemoryVisibilityConverter(params CameraTileStateType[] states)
        {
            m_states = states;
        }

        public ViewStates Convert(CameraTileStateType state, bool lowMemory)
        {
            return lowMemory || m_states.Contains(state) ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
