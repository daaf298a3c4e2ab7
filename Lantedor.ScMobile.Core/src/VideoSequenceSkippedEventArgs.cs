/*
 * Event data telling handlers whether a skipped video sequence was caused by a seek.
 */
using System;

namespace Lantedor.ScMobile.Core
{
    public class VideoSequenceSkippedEventArgs : EventArgs
    {
        public bool FromSeek { get; private set; }
        public VideoSequenceSkippedEventArgs(bool fromSeek) {
            FromSeek = fromSeek;
        }
    }
}
