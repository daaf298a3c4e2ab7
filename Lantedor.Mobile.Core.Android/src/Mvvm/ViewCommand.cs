/*
 * Wraps a required action as an IViewCommand; Execute runs it synchronously on the caller's thread
 * and lets its exceptions propagate.
 */
using System;

namespace Lantedor.Mobile.Core.Android.Mvvm
{
    public class ViewCommand : IViewCommand
    {
        private Action m_action;
        public ViewCommand(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            m_action = action;
        }

        public void Execute()
        {
            m_action();
        }
    }
}
