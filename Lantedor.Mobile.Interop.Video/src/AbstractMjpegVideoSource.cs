/*
 * Produces MJPEG frames from decoded SDK video. Open subscribes to FrameDecoded and
 * VideoDimensionRefreshed on the VideoSourceFilter. OnFrameDecoded drops frames while one is still
 * being processed or when FrameRateEnforcer says no. It then hands the bitmap to a federated or
 * native IFrameHandler, which calls back OnRgbDecodedFrame. That callback resizes the bitmap to
 * the current render size, compresses it to JPEG, stores it as CurrentVideoFrame and passes it to
 * the abstract Post. The volatile m_inProgress flag links the two halves and is cleared when the
 * callback finishes. Error states and blocked viewers get text images rendered at 320x240 instead.
 */
#region
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using Lantedor.Collections.Generic;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Resources;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;
using Lantedor.Sdk.Media.Mobile;
#endregion

namespace Lantedor.Mobile.Interop.Video
{
    internal abstract class AbstractMjpegVideoSource : AbstractVideoSource, IMjpegVideoSource
    {
        #region Fields

        /// <summary>
        /// Its ToString value is the key into m_preGeneratedFrames. Blocked is the only key,
        /// created in the constructor.
        /// </summary>
        public enum GenerateFrame
        {
            Blocked = 0,
        }

        private const string ErrorFormat = "Server error: {0}. Please contact the administrator.";
        protected readonly FrameRateEnforcer m_frameRateEnforcer = new FrameRateEnforcer();
        protected readonly ImageTransform m_imageTransform;
        /// <summary>
        /// The fixed size used for the error and blocked text images. Decoded frames are resized to
        /// m_renderDimensions instead.
        /// </summary>
        protected readonly Size m_imageResolution = new Size(320, 240);
        private readonly IFrameHandler m_frameHandler;
        /// <summary>
        /// Maps a generated-frame kind to JPEG bytes keyed by culture display name. Access happens
        /// in HandledBlockedVideo under m_lockGeneratedFrame.
        /// </summary>
        protected HashTable<string, Dictionary<string, byte[]>> m_preGeneratedFrames;
        /// <summary>
        /// A shared zero-length payload, posted for decoded frames whose data size is 0.
        /// </summary>
        private static byte[] s_emptyArray = new byte[0];

        private readonly object m_lockGeneratedFrame = new object();
        private readonly object m_lockNewFrame = new object();
        /// <summary>
        /// True from the moment OnFrameDecoded accepts a frame until OnRgbDecodedFrame finishes it.
        /// Frames that arrive in between are reported to the fail-safe enforcer as lost.
        /// </summary>
        private volatile bool m_inProgress;
        /// <summary>
        /// Target size for resizing decoded frames. It keeps its default empty Size until the first
        /// VideoDimensionRefreshed event.
        /// </summary>
        private Size m_renderDimensions;

        #endregion

        #region Constructors

        /// <summary>
        /// Both handler types are given OnRgbDecodedFrame as their callback. Only the native
        /// handler also gets the queue for time-consuming work. JPEG quality is fixed at 80 for
        /// every image this source encodes.
        /// </summary>
        internal AbstractMjpegVideoSource(ImageCodecInfo jpegEncoder, IFailSafeEnforcer failSafeEnforcer, bool isFederated, MessageQueue timeConsumingQueue)
            : base(failSafeEnforcer, new VideoSourceFilter())
        {
            if (isFederated)
            {
                m_frameHandler = new FederatedFrameHandler(OnRgbDecodedFrame);
            }
            else
            {
                m_frameHandler = new NativeFrameHandler(OnRgbDecodedFrame, timeConsumingQueue);
            }
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, 80L);

            m_imageTransform = new ImageTransform(jpegEncoder, parameters, m_imageResolution);
            m_preGeneratedFrames = new HashTable<string, Dictionary<string, byte[]>>();
            m_preGeneratedFrames[GenerateFrame.Blocked.ToString()] = new Dictionary<string, byte[]>();
        }

        #endregion

        #region Properties

        public override bool IsNative
        {
            get { return m_frameHandler is NativeFrameHandler; }
        }

        public override DateTime LastVideoFrameTime
        {
            get { return CurrentVideoFrame == null ? DateTime.MinValue : CurrentVideoFrame.DateTime; }
        }

        public override StreamType StreamType
        {
            get { return StreamType.Mjpg; }
        }

        public VideoFrameContent CurrentVideoFrame { get; protected set; }
        protected VideoSourceFilter m_videoSource
        {
            get { return (VideoSourceFilter)m_videoSourceFilterBase; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs from the state-check timer. Only in the Error state does it render the filter's
        /// error details, or an empty string when none exist, into a 320x240 JPEG. It posts that
        /// image as the current frame and sends a keep-alive to the streamers.
        /// </summary>
        protected override void OnCheckState(object state)
        {
            try
            {
                lock (m_lockState)
                {
                    if (State == VideoSourceState.Error)
                    {
                        String errorMessage = String.Format(CultureInfo.InvariantCulture, ErrorFormat, m_videoSource != null && m_videoSource.ErrorDetails != null ? m_videoSource.ErrorDetails.Details : String.Empty);
                        using (Image image = ImageCreator.CreateBitmapImageForString(errorMessage, m_imageResolution.Width, m_imageResolution.Height))
                        using (var imageStream = m_imageTransform.ResizeAndCompress(image))
                        {
                            CurrentVideoFrame = new VideoFrameContent(imageStream.GetBuffer(), DateTime.UtcNow);
                            Post(CurrentVideoFrame);
                        }
                        SendKeepAliveStreamEventToStreamers();
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceError(ex, "OnTimer m_state {0}", State);
                DebuggerHelper.Break();
            }
        }

        /// <summary>
        /// The finally block clears m_inProgress on every path, including the early return when
        /// Closed and any exception. Without this, OnFrameDecoded would drop every later frame. The
        /// bitmap is disposed here, separately from the decoded content that OnFrameDecoded
        /// disposes.
        /// </summary>
        protected void OnRgbDecodedFrame(RgbDecodedFrame rgbDecodedFrame, DateTime frameTime)
        {
            try
            {
                if (State == VideoSourceState.Closed)
                    return;

                // Hack: Old network video recorder returns 704x288 for PAL or 704x240 NTSC
                var disableAspectRatioMaintenance = rgbDecodedFrame.Bitmap.Width == 704 && (rgbDecodedFrame.Bitmap.Height == 240 || rgbDecodedFrame.Bitmap.Height == 288);

                // The third argument turns off aspect-ratio maintenance only for 704-wide frames
                // that are 240 or 288 high. Every other size keeps its aspect ratio.
                using (Stream imageStream = m_imageTransform.ResizeAndCompress(m_renderDimensions, rgbDecodedFrame.Bitmap, !disableAspectRatioMaintenance))
                {
                    m_frameRateSentCounter.UpdateCounters(imageStream.Length);
                    // The cast to MemoryStream depends on ResizeAndCompress returning one. Frame
                    // times are stored in UTC.
                    CurrentVideoFrame = new VideoFrameContent(((MemoryStream)imageStream).GetBuffer(), frameTime.ToUniversalTime(), true);
                    Post(CurrentVideoFrame);
                }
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
                    m_inProgress = false;
                    rgbDecodedFrame.Dispose();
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

        protected abstract void Post(global::Lantedor.Mobile.Interop.Video.VideoFrameContent frame);

        /// <summary>
        /// A frame is skipped early only when its content is disposed and it also has no time.
        /// Disposed content with a real time still goes on to the checks below.
        /// </summary>
        private void OnFrameDecoded(object sender, FrameDecodedEventArgs e)
        {
            // Records whether this call set m_inProgress. The catch block then clears the flag
            // only if it belongs to this frame and not to one still being handled.
            bool inProgressSet = false;
            try
            {
                if (e.DecodedFrameContent.IsDisposed && e.FrameTime == DateTime.MinValue)
                    return;

                m_frameRateReceivedCounter.UpdateCounters(e.DecodedFrameContent.DataSize);

                if (State == VideoSourceState.Closed)
                    return;

                if (m_videoSource.Dimension.IsEmpty || m_videoSource.Dimension.Width == 0 || m_videoSource.Dimension.Height == 0)
                    return;

                if (StreamersCount == 0)
                    return;

                // The in-progress test and the rate check share one lock, so only one thread can
                // claim a frame slot.
                lock (m_lockNewFrame)
                {
                    if (m_inProgress)
                    {
                        m_failSafeEnforcer.ReportFrameLost();
                        return;
                    }

                    // Live sources pace by the frame's own timestamp in milliseconds. Other
                    // sources pace by Environment.TickCount.
                    long nowMs = IsLive ? e.FrameTime.Ticks / TimeSpan.TicksPerMillisecond : Environment.TickCount;
                    if (!m_frameRateEnforcer.NeedToProcess(nowMs))
                        return;

                    m_inProgress = true;
                    inProgressSet = true;
                }

                if (State != VideoSourceState.Closed)
                {
                    lock (m_lockState)
                    {
                        // Re-checked under the lock so the state never moves back from Closed to
                        // Streaming, or to Streaming after the filter itself has closed.
                        if (State != VideoSourceState.Closed && m_videoSource != null && m_videoSource.State != PlayerState.Closed)
                        {
                            State = VideoSourceState.Streaming;
                        }
                    }
                }

                PreviewNewFrameDecoded(e);

                // Filter decoded frames
                if (e.DecodedFrameContent.DataSize == 0)
                {
                    // A zero-size frame produces no bitmap work, so the flag is released here
                    // instead of in OnRgbDecodedFrame.
                    CurrentVideoFrame = new VideoFrameContent(s_emptyArray, e.FrameTime.ToUniversalTime(), true);
                    Post(CurrentVideoFrame);
                    m_inProgress = false;
                    return;
                }

                RgbDecodedFrame rgbDecodedFrame = e.DecodedFrameContent.GetBitmap();

                // From here m_inProgress is cleared by OnRgbDecodedFrame, which the handler calls.
                m_frameHandler.HandleRgbDecodedFrame(rgbDecodedFrame, e.FrameTime);
            }
            catch (Exception ex)
            {
                if (inProgressSet)
                {
                    m_inProgress = false;
                }
                if (m_logger != null)
                {
                    m_logger.TraceError(ex);
                }
            }
            finally
            {
                try
                {
                    e.DecodedFrameContent.Dispose();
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

        /// <summary>
        /// Unsubscribing from both events before the base close stops new frames and dimension
        /// updates during shutdown.
        /// </summary>
        public override void Close()
        {
            if (m_videoSource != null)
            {
                m_videoSource.VideoDimensionRefreshed -= OnVideoDimensionRefreshed;
                m_videoSource.FrameDecoded -= OnFrameDecoded;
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

            m_videoSource.VideoDimensionRefreshed += OnVideoDimensionRefreshed;
            m_videoSource.FrameDecoded += OnFrameDecoded;
        }

        /// <summary>
        /// Nothing is sent once the end of the stream is reached. Otherwise the streamer gets a
        /// localized text image in place of the frame, stamped with the frame's time.
        /// </summary>
        protected override void HandledBlockedVideo(IVideoStreamer streamer, VideoFrameContent frame)
        {
            if (State == VideoSourceState.EndReached)
                return;

            base.HandledBlockedVideo(streamer, frame);

            byte[] blockedFrame;
            lock (m_lockGeneratedFrame)
            {
                // The inner dictionary is recreated and stored back if the entry is missing or of
                // another type. After this line the Blocked key always holds a dictionary.
                var preGeneratedImages = m_preGeneratedFrames[GenerateFrame.Blocked.ToString()] as Dictionary<string, byte[]> ?? new Dictionary<string, byte[]>();
                m_preGeneratedFrames[GenerateFrame.Blocked.ToString()] = preGeneratedImages;
                // One image is rendered per culture display name and then reused, so the text is
                // drawn and encoded only once per culture.
                if (!preGeneratedImages.ContainsKey(streamer.UserCulture.DisplayName))
                {
                    using (var image = ImageCreator.CreateBitmapImageForString(StringManager.GetString(streamer.UserCulture, 1800), m_imageResolution.Width, m_imageResolution.Height))
                    using (MemoryStream imageStream = m_imageTransform.ResizeAndCompress(image))
                    {
                        blockedFrame = imageStream.GetBuffer();
                        preGeneratedImages[streamer.UserCulture.DisplayName] = blockedFrame;
                    }
                }
                else
                {
                    blockedFrame = preGeneratedImages[streamer.UserCulture.DisplayName];
                }
            }

            var blockedFrameContent = new VideoFrameContent(blockedFrame, frame.DateTime);
            streamer.Post(blockedFrameContent);
        }

        protected virtual void PreviewNewFrameDecoded(FrameDecodedEventArgs e)
        {
        }

        /// <summary>
        /// The floating-point rendering size is truncated to whole pixels. It is used for the next
        /// frames resized in OnRgbDecodedFrame.
        /// </summary>
        private void OnVideoDimensionRefreshed(object sender, VideoDimensionRefreshedEventArgs videoDimensionRefreshedEventArgs)
        {
            m_renderDimensions = new Size((int)videoDimensionRefreshedEventArgs.RenderingDimension.Width, (int)videoDimensionRefreshedEventArgs.RenderingDimension.Height);
        }

        #endregion
    }
}
