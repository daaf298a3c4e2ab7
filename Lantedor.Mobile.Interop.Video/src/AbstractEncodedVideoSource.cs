/*
 * Turns encoded H.264 frames from the SDK's EncodedVideoSourceFilter into EncodedVideoFrameContent
 * messages for subclasses. Open subscribes to the filter's EncodedFrameReceived event, and Close
 * unsubscribes before the base close. Each accepted frame updates the received and sent counters,
 * moves the source to Streaming and is copied out of the SDK buffer. It is then handed to the
 * abstract Post together with decoder parameters taken once from the stream. ParseNalUnits is a
 * shared helper that splits a buffer on 4-byte start codes.
 */
#region
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Utilities;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;
using Lantedor.Sdk.Media.Mobile;
#endregion

namespace Lantedor.Mobile.Interop.Video
{
    internal abstract class AbstractEncodedVideoSource : AbstractVideoSource
    {
        #region Fields

        /// <summary>
        /// The 4-byte start code searched for by both ParseNalUnits and LoadDecoderParams. Shorter
        /// start codes are not matched.
        /// </summary>
        private static readonly byte[] NalStartCode = new byte[] { 0, 0, 0, 1 };

        /// <summary>
        /// Stays null until LoadDecoderParams finds exactly two start codes. Every later frame is
        /// then posted with the same pair.
        /// </summary>
        private Tuple<byte[], byte[]> m_decoderParams;
        protected DateTime m_lastVideoFrameTime = DateTime.MinValue;

        #endregion

        #region Constructors

        internal AbstractEncodedVideoSource(IFailSafeEnforcer failSafeEnforcer)
            : base(failSafeEnforcer, new EncodedVideoSourceFilter())
        {
        }

        #endregion

        #region Properties

        public override bool IsNative
        {
            get { return true; }
        }

        public override DateTime LastVideoFrameTime
        {
            get { return m_lastVideoFrameTime; }
        }

        public override StreamType StreamType
        {
            get { return StreamType.H264; }
        }

        /// <summary>
        /// Environment.TickCount at the last forwarded frame. LiveEncodedVideoSource compares it
        /// against the timer interval to detect that video has stopped.
        /// </summary>
        protected int CurrentImageSystemTick { get; private set; }

        protected EncodedVideoSourceFilter m_videoSource
        {
            get { return (EncodedVideoSourceFilter)m_videoSourceFilterBase; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The received counter is updated before the Closed and no-streamer checks, so it counts
        /// frames even when none are forwarded. The sent counter counts only frames that reach
        /// Post. Exceptions are logged and not rethrown, and the SDK frame is always disposed in
        /// finally.
        /// </summary>
        private void OnEncodedFrameReceived(object sender, EncodedFrameReceivedEventArgs e)
        {
            try
            {
                if (e.EncodedFrameContent.IsDisposed)
                    return;

                if (e.EncodedFrameContent.DataSize == 0)
                    return;

                m_frameRateReceivedCounter.UpdateCounters(e.EncodedFrameContent.DataSize);

                if (State == VideoSourceState.Closed)
                    return;

                if (StreamersCount == 0)
                    return;

                m_lastVideoFrameTime = e.FrameTime;
                CurrentImageSystemTick = Environment.TickCount;

                // Double-checked so the lock is taken only on the transition into Streaming, not
                // on every frame.
                if (State != VideoSourceState.Streaming)
                {
                    lock (m_lockState)
                    {
                        if (State != VideoSourceState.Streaming)
                        {
                            State = VideoSourceState.Streaming;
                        }
                    }
                }

                PreviewNewEncodedFrame(e);

                m_frameRateSentCounter.UpdateCounters(e.EncodedFrameContent.DataSize);

                // If a frame has null parameters or a number of start codes other than two,
                // loading is retried on later frames until it succeeds.
                if (m_decoderParams == null)
                {
                    LoadDecoderParams(e.EncodedFrameContent.DecoderParameters);
                }

                // The data is copied because the SDK content is disposed in finally, before the
                // posted frame may be consumed.
                var frameData = new byte[e.EncodedFrameContent.DataSize];
                Buffer.BlockCopy(e.EncodedFrameContent.Data, 0, frameData, 0, e.EncodedFrameContent.DataSize);

                Post(new EncodedVideoFrameContent(frameData, e.FrameTime, e.IsKeyFrame, m_decoderParams, false));
            }
            catch (Exception ex)
            {
                if (m_logger != null)
                {
                    m_logger.TraceError(ex);
                }
            }
            finally
            {
                try
                {
                    e.EncodedFrameContent.Dispose();
                }
                catch (Exception ex)
                {
                    if (m_logger != null)
                    {
                        m_logger.TraceError(ex);
                    }
                    DebuggerHelper.Break();
                }
            }
        }

        public override void Add(IVideoStreamer sink)
        {
            base.Add(sink);
        }

        /// <summary>
        /// Reports success without calling the base class. LiveEncodedVideoSource relies on this
        /// when it returns base.RemoveStreamer after its own removal.
        /// </summary>
        public override bool RemoveStreamer(IVideoStreamer videoStreamer)
        {
            return true;
        }

        /// <summary>
        /// Unsubscribing first stops further frames from arriving while the base close runs.
        /// </summary>
        public override void Close()
        {
            if (m_videoSource != null)
            {
                m_videoSource.EncodedFrameReceived -= OnEncodedFrameReceived;
            }

            base.Close();
        }

        public override void Open(IEngine sdkEngine, MessageQueue queue, Guid cameraId,
            MessagePort<StreamerClosedNotification> notificationPort,
            MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort,
            MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort,
            MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
        {
            base.Open(sdkEngine, queue, cameraId, notificationPort, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort);

            m_videoSource.EncodedFrameReceived += OnEncodedFrameReceived;
        }
        protected abstract void Post(EncodedVideoFrameContent frame);

        /// <summary>
        /// Each unit excludes its start code and runs up to the next start code or the end of the
        /// buffer. For example, a 20-byte buffer with start codes at 0 and 10 gives bytes 4–9 and
        /// 14–19, six bytes each. With no start code, the list holds the original array itself
        /// rather than a copy.
        /// </summary>
        protected static List<byte[]> ParseNalUnits(byte[] frameData)
        {
            List<byte[]> nalUnits = new List<byte[]>();
            int[] indexOfStartCodes = ByteHelper.Locate(frameData, NalStartCode);

            if (indexOfStartCodes.Length > 0)
            {
                int i = 0;
                foreach (int startSlice in indexOfStartCodes)
                {
                    byte[] unit;
                    int length;
                    if (i == indexOfStartCodes.Length - 1)
                    {
                        length = frameData.Length - startSlice - 4;
                        unit = new byte[length];
                        Buffer.BlockCopy(frameData, startSlice + 4, unit, 0, length);
                    }
                    else
                    {
                        length = indexOfStartCodes[i + 1] - startSlice - 4;
                        unit = new byte[length];
                        Buffer.BlockCopy(frameData, startSlice + 4, unit, 0, length);
                    }
                    nalUnits.Add(unit);
                    i++;
                }
            }
            else
            {
                nalUnits.Add(frameData);
            }

            return nalUnits;
        }

        protected virtual void PreviewNewEncodedFrame(EncodedFrameReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Used only when exactly two start codes are present. The first unit runs from after the
        /// first code up to the second code, and the second unit runs from after the second code to
        /// the end.
        /// </summary>
        private void LoadDecoderParams(byte[] decoderParameters)
        {
            if (decoderParameters == null)
                return;

            var indices = ByteHelper.Locate(decoderParameters, NalStartCode);

            if (indices.Length == 2)
            {
                int length1 = indices[1] - indices[0] - 4;
                var nal1 = new byte[length1];
                Buffer.BlockCopy(decoderParameters, indices[0] + 4, nal1, 0, length1);

                int length2 = decoderParameters.Length - indices[1] -4;
                var nal2 = new byte[length2];
                Buffer.BlockCopy(decoderParameters, indices[1] + 4, nal2, 0, length2);

                m_decoderParams = new Tuple<byte[], byte[]>(nal1, nal2);
            }
        }
        #endregion
    }
}
