/*
 * Event arguments that carry one received video frame, fixed at construction, to subscribers of a
 * frame event.
 */
using System;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class FrameReceivedEventArgs : EventArgs
    {
        public FrameReceivedEventArgs(VideoFrameData frame)
        {
            FrameReceived = frame;
        }

        public VideoFrameData FrameReceived { get; private set; }

    }
}
