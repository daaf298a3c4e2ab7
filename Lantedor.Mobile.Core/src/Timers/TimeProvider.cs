/*
 * Supplies the current local time through ITimeProvider, read fresh on each access.
 */
using System;

namespace Lantedor.Mobile.Core.Timers
{
    sealed class TimeProvider : ITimeProvider
    {
        public DateTime Now => DateTime.Now;
    }
}
