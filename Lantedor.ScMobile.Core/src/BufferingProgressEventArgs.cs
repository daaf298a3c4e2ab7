/*
 * Carries a buffering progress integer to event handlers; the value is fixed at construction.
 */
using System;

namespace Lantedor.ScMobile.Core
{
    public class BufferingProgressEventArgs : EventArgs
    {
        public int Progress { get; private set; }

        public BufferingProgressEventArgs(int progress)
        {
            Progress = progress;
        }
    }
}
