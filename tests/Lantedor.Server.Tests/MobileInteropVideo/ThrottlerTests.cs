using System;
using System.Collections.Generic;
using System.Threading;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Interop.Video;
using Xunit;

namespace Lantedor.Server.Tests.MobileInteropVideo
{
    /// <summary>How the throttlers between a video source and a streamer treat a reader slower than the camera.</summary>
    public class ThrottlerTests
    {
        [Fact]
        public void H264ThrottlerSkipsToTheNextKeyFrameForASlowReader()
        {
            var received = new List<string>();
            var done = new ManualResetEventSlim();
            var throttler = new H264FramesThrottler();
            throttler.VideoFrameReady += (sender, e) =>
            {
                lock (received)
                {
                    received.Add(((EncodedVideoFrameContent)e.VideoFrameContent).IsKeyFrame ? "K" + e.VideoFrameContent.Data[0] : "P" + e.VideoFrameContent.Data[0]);
                    if (received.Count == 1)
                    {
                        // Holding the handler for 500 ms on the first frame makes this a slow
                        // reader. Frames 1 to 5 are all posted while frame 0 is still being
                        // handled.
                        Thread.Sleep(500);
                    }
                    // Frame 5 is the last one posted, so the wait ends only after every frame that
                    // will be delivered has been recorded.
                    if (e.VideoFrameContent.Data[0] == 5)
                    {
                        done.Set();
                    }
                }
            };

            Post(throttler, 0, true);
            // Gives frame 0 time to reach the handler and start its sleep before the others are
            // posted. Without it, the frames could be delivered before the reader is slow.
            Thread.Sleep(100);
            for (byte i = 1; i <= 5; i++)
            {
                Post(throttler, i, i == 4);
            }

            Assert.True(done.Wait(5000));
            // P1 to P3 arrive while the reader is busy and are dropped. Delivery resumes at key
            // frame 4, and P5 follows it because it comes after that key frame.
            Assert.Equal(new[] { "K0", "K4", "P5" }, received);
            throttler.Close();
        }

        [Fact]
        public void OneFrameAtATimeThrottlerGivesTheLatestFrameWhenTheReaderIsReady()
        {
            using (var queue = new MessageQueue("ThrottlerTest"))
            {
                var received = new List<byte>();
                var gotFrame = new AutoResetEvent(false);
                var throttler = new OneVideoFrameAtATimeThrottler(queue);
                throttler.VideoFrameReady += (sender, e) =>
                {
                    lock (received)
                    {
                        received.Add(e.VideoFrameContent.Data[0]);
                    }
                    gotFrame.Set();
                };

                throttler.Post(new VideoFrameContent(new byte[] { 1 }, DateTime.UtcNow));
                Assert.True(gotFrame.WaitOne(5000));
                throttler.Post(new VideoFrameContent(new byte[] { 2 }, DateTime.UtcNow));
                throttler.Post(new VideoFrameContent(new byte[] { 3 }, DateTime.UtcNow));
                // After a frame is delivered, nothing more is handed over until the reader says it
                // is ready, even though 2 and 3 were posted.
                Assert.False(gotFrame.WaitOne(300));

                // Readiness hands over only the latest frame, so 3 arrives and 2 is never seen.
                throttler.ReadyForMoreData();
                Assert.True(gotFrame.WaitOne(5000));
                throttler.ReadyForMoreData();
                // Nothing was posted after 3, so a second readiness delivers nothing.
                Assert.False(gotFrame.WaitOne(300));
                Assert.Equal(new byte[] { 1, 3 }, received);
            }
        }

        private static void Post(IVideoFrameThrottler throttler, byte id, bool key)
        {
            // The frame's one data byte is its id, which is how the handlers tell frames apart.
            throttler.Post(new EncodedVideoFrameContent(new[] { id }, DateTime.UtcNow, key, null, false));
        }
    }
}
