/*
 * Event payload telling subscribers whether a skipped video sequence came from a seek; the value
 * is fixed at construction.
 */
using System;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class VideoSequenceSkippedEventArgs : EventArgs
    {
        public bool FromSeek { get; private set; }

        public VideoSequenceSkippedEventArgs(bool fromSeek)
        {
            FromSeek = fromSeek;
        }
    }
}
