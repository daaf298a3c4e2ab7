/*
 * Event payload carrying one UTC seek time, set in the constructor; the private setter keeps
 * subscribers from changing it.
 */
using System;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class SeekTimeChangedEventArgs : EventArgs
    {
        public DateTime NewSeekTimeUtc { get; private set; }

        public SeekTimeChangedEventArgs(DateTime newSeekTimeUtc)
        {
            NewSeekTimeUtc = newSeekTimeUtc;
        }
    }
}
