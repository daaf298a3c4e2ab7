/*
 * Abstraction for executing an action, with timing and thread left to implementations.
 */
using System;

namespace Lantedor.Mobile.Core.Messaging
{
    public interface IActionRunner
    {
        void Run(Action action);
    }
}
