/*
 * Implements IFrameHandler by calling the constructor's callback directly on the caller's thread
 * for each decoded RGB frame and its time, without queuing.
 */
using System;
using Lantedor.Sdk.Media;


namespace Lantedor.Mobile.Interop.Video
{
    class FederatedFrameHandler : IFrameHandler
    {
        readonly Action<RgbDecodedFrame, DateTime> m_onRgbDecodedFrame;

        public FederatedFrameHandler(Action<RgbDecodedFrame, DateTime> onRgbDecodedFrame)
        {
            m_onRgbDecodedFrame = onRgbDecodedFrame;
        }

        public void HandleRgbDecodedFrame(RgbDecodedFrame rgbDecodedFrame, DateTime frameTime)
        {
            m_onRgbDecodedFrame(rgbDecodedFrame, frameTime);
        }
    }
}
