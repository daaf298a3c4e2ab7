/*
 * Implements IFrameHandler by posting each frame and its time as a tuple to a port, then returning
 * at once. A handler registered once in the constructor unpacks each tuple and runs the callback
 * on the supplied time-consuming queue. Because the handler is registered through
 * ActivateExclusiveHandlers, callback work moves off the thread that delivered the frame.
 */
using System;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Sdk.Media;


namespace Lantedor.Mobile.Interop.Video
{
    class NativeFrameHandler : IFrameHandler
    {
        readonly MessagePort<Tuple<RgbDecodedFrame, DateTime>> m_rgbFramePort = new MessagePort<Tuple<RgbDecodedFrame, DateTime>>();
        readonly Action<RgbDecodedFrame, DateTime> m_onRgbDecodedFrame;

        public NativeFrameHandler(Action<RgbDecodedFrame, DateTime> onRgbDecodedFrame, MessageQueue timeConsumingQueue)
        {
            m_onRgbDecodedFrame = onRgbDecodedFrame;
            // Each posted tuple is split back into the frame and its time before the callback is
            // invoked.
            MessageDispatcher.ActivateExclusiveHandlers(
                timeConsumingQueue,
                MessageHandler.Set<Tuple<RgbDecodedFrame, DateTime>>(m_rgbFramePort, rgbDecodedFrameAndFrameTime => m_onRgbDecodedFrame(rgbDecodedFrameAndFrameTime.Item1, rgbDecodedFrameAndFrameTime.Item2)));
        }

        public void HandleRgbDecodedFrame(RgbDecodedFrame rgbDecodedFrame, DateTime frameTime)
        {
            m_rgbFramePort.Post(new Tuple<RgbDecodedFrame, DateTime>(rgbDecodedFrame, frameTime));
        }
    }
}
