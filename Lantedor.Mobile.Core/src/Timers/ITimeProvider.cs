/*
 * Supplies the current date and time through an injectable interface.
 */
using System;

namespace Lantedor.Mobile.Core.Timers
{
    public interface ITimeProvider
    {
        DateTime Now { get; }
    }
}
