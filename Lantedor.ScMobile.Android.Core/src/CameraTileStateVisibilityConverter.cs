using System.Linq;
using Android.Views;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Converter that checks for the visibility state of a layout element
    /// </summary>
    public class CameraTileStateVisibilityConverter : IBindingConverter<CameraTileStateType, ViewStates>
    {
        private readonly ViewStates m_invisibleState;
        private readonly CameraTileStateType[] m_states;

        /// <summary>
        ///   Initializes a new instance of the <see cref="CameraTileStateVisibilityConverter" /> class.
        /// </summary>
        /// <param name="states">The states for which the view is visible.</param>
        /// <remarks>The default <see cref="ViewStates" /> to be used if not visible is set to <see cref="ViewStates.Gone" /></remarks>
        public CameraTileStateVisibilityConverter(params CameraTileStateType[] states)
            : this(ViewStates.Gone, states)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraTileStateVisibilityConverter"/> class.
        /// </summary>
        /// <param name="invisibleState">State of the invisible.</param>
        /// <param name="states">The states.</param>
        public CameraTileStateVisibilityConverter(ViewStates invisibleState, params CameraTileStateType[] states)
        {
            m_invisibleState = invisibleState;
            // The array is stored as passed; with no states given, every state maps to the
            // invisible state.
            m_states = states;
        }

        /// <summary>
        ///   Converts the specified state to a visibility state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>
        ///   A <see cref="ViewStates" /> value that indicates the visibility state according to the argument.
        /// </returns>
        public ViewStates Convert(CameraTileStateType state)
        {
            // Visible only for the listed states; otherwise the configured invisible state, which
            // the shorter constructor sets to Gone so the hidden view takes no layout space.
            return m_states.Contains(state) ? ViewStates.Visible : m_invisibleState;
        }
    }
}
