/*
 * Builds video streamers for mobile and web requests and holds each one in a pending map under a
 * new instance id until a start call initializes and starts it, then moves it to the active map.
 * The create methods choose the streamer class from the H.264 flag, the protocol string and the
 * version number. Each pending entry stores an expiry of creation time plus 20 seconds. A timer on
 * the message queue fires every 10 seconds, and its handler drops expired pending entries and
 * re-arms the timer. A caller therefore has to start a streamer through the returned id before it
 * expires; active streamers leave the cache only through TryRemoveStreamer.
 */
namespace Lantedor.Mobile.Interop.Video
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using Common.Ccr;
    using Common.Messages;
    using Lantedor.Diagnostics.Logging;
    using Net;

    /// <summary>
    /// Handles creating, managing and deleting of video streamers.
    /// </summary>
    internal class StreamerCache : IStreamerCache
    {
        /// <summary>
        /// Streamers that have been initialized and started; entries are removed only by
        /// TryRemoveStreamer.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IVideoStreamer> m_activeStreamers;
        /// <summary>
        /// Item2 holds the expiry time, not the creation time.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Tuple<IVideoStreamer, DateTime>> m_pendingStreamers;
        private readonly MessageQueue m_queue;
        private readonly string m_serverId;
        private bool m_disposed;
        private ILogger m_logger;

        /// <summary>
        /// Gets the list of the active streamers.
        /// </summary>
        public IEnumerable<IVideoStreamer> ActiveStreamers { get { return m_activeStreamers.Values; } }

        // pending streamers are removed once their time to live has expired; they are checked at this interval.
        private static readonly TimeSpan s_intervalCleanup = TimeSpan.FromSeconds(10);
        /// <summary>
        /// With the 10-second check a pending streamer can outlive this limit: if the timer was
        /// armed at t=0 and a streamer is created at t=1, it expires at t=21 and is only removed on
        /// the check at t=30.
        /// </summary>
        private static readonly TimeSpan s_pendingStreamerTimeToLive = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Receives timer ticks; the handler does not use the DateTime it carries.
        /// </summary>
        private readonly MessagePort<DateTime> m_timerCleanupPort = new MessagePort<DateTime>();

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="queue">The queue.</param>
        public StreamerCache(string serverId, MessageQueue queue)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            m_serverId = serverId;
            m_queue = queue;
            m_activeStreamers = new ConcurrentDictionary<Guid, IVideoStreamer>();
            m_pendingStreamers = new ConcurrentDictionary<Guid, Tuple<IVideoStreamer, DateTime>>();
            m_logger = GlobalLogManager.CreateInstanceLogger(this);

            // The cleanup handler is registered before the first timer is armed, so the first tick
            // always has a handler.
            queue.ActivateExclusiveHandlers(
                m_timerCleanupPort.Set(OnCleanupPendingStreamers)
            );

            m_queue.ActivateTimer(s_intervalCleanup, m_timerCleanupPort);
        }

        #region Disposing

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing && m_logger != null)
            {
                m_logger.Dispose();
            }
            m_logger = null;
            m_disposed = true;
        }

        #endregion

        private void OnCleanupPendingStreamers(DateTime timer)
        {
            try
            {
                // The values are copied to a list first, so the concurrent map is not enumerated
                // while entries are removed. Expiry is compared against local DateTime.Now, the
                // same clock used when the entry was stored.
                var oldPendingStreamers = m_pendingStreamers.Values.ToList()
                                                            .Where(pendingStreamer => DateTime.Now >= pendingStreamer.Item2)
                                                            .Select(pendingStreamer => pendingStreamer.Item1)
                                                            .ToList();

                // Expired streamers are only dropped from the map; Stop and Dispose are not called
                // on them here. Each entry is removed by the streamer's InstanceId, which matches
                // its key because the create methods pass the same id to the constructor.
                foreach (var oldPendingStreamer in oldPendingStreamers)
                {
                    Tuple<IVideoStreamer, DateTime> toRemove;
                    m_pendingStreamers.TryRemove(oldPendingStreamer.InstanceId, out toRemove);
                }
            }
            finally
            {
                // Re-armed in finally, so a failed pass does not stop later cleanups.
                m_queue.ActivateTimer(s_intervalCleanup, m_timerCleanupPort);
            }
        }

        /// <summary>
        /// Creates a mobile video streamer.
        /// </summary>
        /// <param name="cameraGuid">The camera guid.</param>
        /// <param name="sessionInfo"></param>
        /// <param name="streamingVersion">The streaming version.</param>
        /// <param name="h264">A value indicating whether the streamer should use H264 or not.</param>
        /// <param name="streamingProtocol">The streaming protocol.</param>
        /// <returns></returns>
        public Guid CreateMobileStreamer(Guid cameraGuid, SessionInfo sessionInfo, int streamingVersion, bool h264, string streamingProtocol)
        {
            // The same new id becomes the map key and is passed to the streamer, and the caller
            // uses it for later start and lookup calls.
            var instanceId = Guid.NewGuid();

            IVideoStreamer videoStreamer;
            if (h264)
            {
                if (!string.IsNullOrEmpty(streamingProtocol))
                {
                    // The protocol is matched case-insensitively, so "hls" selects HLS. For HLS,
                    // version 2 selects V2 and every other version, such as 1 or 3, selects V1. An
                    // unknown protocol throws before anything is added to the cache.
                    switch (streamingProtocol.ToUpperInvariant())
                    {
                        case "HLS":
                            // the new HLS implementation streams on its own port
                            videoStreamer = (streamingVersion != 2)
                                                ? (IVideoStreamer)new MobileHlsVideoInstanceStreamerV1(instanceId, cameraGuid, sessionInfo, m_serverId)
                                                : new MobileHlsVideoInstanceStreamerV2(instanceId, cameraGuid, sessionInfo, m_serverId);
                            break;
                        case "FLV":
                            videoStreamer = new FlvH264VideoStreamerV1(instanceId, cameraGuid, sessionInfo, false);
                            break;
                        default:
                            throw new ArgumentException(string.Format("protocol {0} not supported", streamingProtocol), "streamingProtocol");
                    }

                }
                else
                {
                    // the old implementation uses HTTP
                    videoStreamer = new MobileH264VideoStreamerV1(instanceId, cameraGuid, sessionInfo, m_serverId);
                }
            }
            else
            {
                // Version 2 selects the V2 MJPEG streamer; any other value, including 0 or 3,
                // falls back to V1.
                switch (streamingVersion)
                {
                    case 2:
                        videoStreamer = new MobileMjpegVideoStreamerV2(instanceId, cameraGuid, sessionInfo, m_serverId, m_queue);
                        break;
                    default:
                        videoStreamer = new MobileMjpegVideoStreamerV1(instanceId, cameraGuid, sessionInfo, m_queue);
                        break;
                }
            }

            // The entry's expiry is set 20 seconds from now; TryAdd cannot collide because the id
            // was just generated.
            m_pendingStreamers.TryAdd(instanceId, new Tuple<IVideoStreamer, DateTime>(videoStreamer, DateTime.Now + s_pendingStreamerTimeToLive));
            m_logger.TraceInformation("Mobile VideoStreamer created. InstanceId {0}, StreamingProtocol {1}, StreamingVersion {2}", instanceId, streamingProtocol, streamingVersion);

            return instanceId;
        }

        /// <summary>
        /// Creates a web synchronous video streamer.
        /// </summary>
        /// <param name="cameraGuid">The camera guid.</param>
        /// <param name="sessionInfo"></param>
        /// <param name="h264">if set to <c>true</c> [h264].</param>
        /// <param name="version">The streamer version.</param>
        /// <param name="protocol">The streaming protocol.</param>
        /// <returns></returns>
        public Guid CreateWebStreamer(Guid cameraGuid, SessionInfo sessionInfo, bool h264, int version, string protocol)
        {
            var instanceId = Guid.NewGuid();

            // Logged before the streamer is built, so the id is logged even when an unsupported
            // protocol throws below.
            m_logger.TraceInformation("Web VideoStreamer created. InstanceId {0}", instanceId);

            IVideoStreamer videoStreamer;
            if (h264)
            {
                if (!string.IsNullOrEmpty(protocol))
                {
                    switch (protocol.ToUpperInvariant())
                    {
                        case "FLV":
                            // This passes true for the web-session flag, unlike the
                            // mobile FLV path.
                            videoStreamer = new FlvH264VideoStreamerV1(instanceId, cameraGuid, sessionInfo, true);
                            break;
                        default:
                            throw new ArgumentException(string.Format("protocol {0} not supported", protocol), "protocol");
                    }

                }
                else
                {
                    videoStreamer = new WebH264StreamerV1(instanceId, cameraGuid, sessionInfo, m_serverId);
                }
            }
            else
            {
                // Same fallback as the mobile path: only version 2 selects V2.
                switch (version)
                {
                    case 2:
                        videoStreamer = new WebMjpegVideoStreamerV2(instanceId, cameraGuid, sessionInfo, m_serverId, m_queue);
                        break;
                    default:
                        videoStreamer = new WebMjpegVideoStreamerV1(instanceId, cameraGuid, sessionInfo, m_queue);
                        break;
                }
            }


            m_pendingStreamers.TryAdd(instanceId, new Tuple<IVideoStreamer, DateTime>(videoStreamer, DateTime.Now + s_pendingStreamerTimeToLive));

            return instanceId;
        }

        /// <summary>
        /// Initialize runs first, then Start, and only then is the entry moved to active. If Start
        /// throws, the streamer stays pending until the cleanup removes it.
        /// </summary>
        public void InitializeAndStartStreamer(Guid instanceId, string serverId, IHttpContext context, MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort, CultureInfo userCulture, IStreamerEventListener streamerEventListener, DateTime? startTime)
        {
            var streamer = GetAndInitializeStreamer(instanceId, queue, startVideoStreamingActionPort, userCulture, streamerEventListener);
            streamer.Start(context, startTime);
            SetStreamerToActive(instanceId);
        }

        public void InitializeAndStartWebH264Streamer(Guid instanceId, string serverId, HttpListenerContext httpListenerContext, MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort, CultureInfo userCulture, IStreamerEventListener streamerEventListener, DateTime? startTime)
        {
            var streamer = GetAndInitializeStreamer(instanceId, queue, startVideoStreamingActionPort, userCulture, streamerEventListener);

            // Only a WebH264 streamer is accepted; any other type throws NotSupportedException
            // after Initialize has already run. The listener context is wrapped before Start is
            // called.
            switch (streamer.StreamerType)
            {
                case VideoStreamerType.WebH264:
                    if (streamer.Version == 2)
                    {
                        streamer.Start(new HttpListenterContextWrapper(httpListenerContext), startTime);
                    }
                    else
                    {
                        streamer.Start(new HttpListenterContextWrapper(httpListenerContext), startTime);
                    }

                    break;
                default:
                    throw new NotSupportedException("Expected a streamer of type WebFlv");
            }

            SetStreamerToActive(instanceId);
        }


        public void InitializeAndStartWebMjpegV1Streamer(Guid instanceId, string serverId, StartWebVideoStreamingAction startWebVideoStreamingAction, MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort, CultureInfo userCulture, IStreamerEventListener streamerEventListener)
        {
            var streamer = GetAndInitializeStreamer(instanceId, queue, startVideoStreamingActionPort, userCulture, streamerEventListener);

            if (streamer.StreamerType != VideoStreamerType.WebMjpeg)
            {
                throw new NotSupportedException("Expected a streamer of type WebMjpeg");
            }

            // The type check above allows the cast, and Start here takes the server id and the web
            // streaming action instead of an HTTP context.
            var webMjpegVideoStreamer = streamer as WebMjpegVideoStreamerV1;
            webMjpegVideoStreamer.Start(serverId, startWebVideoStreamingAction);

            SetStreamerToActive(instanceId);
        }

        /// <summary>
        /// Searches only the pending map and returns the streamer without its expiry.
        /// </summary>
        public bool TryGetPendingStreamer(Guid instanceId, out IVideoStreamer videoStreamer)
        {
            Tuple<IVideoStreamer, DateTime> videoStreamerTuple;
            if (m_pendingStreamers.TryGetValue(instanceId, out videoStreamerTuple))
            {
                videoStreamer = videoStreamerTuple.Item1;
                return true;
            }

            videoStreamer = null;
            return false;
        }

        /// <summary>
        /// Searches only the active map, so a streamer that was created but not yet started is not
        /// found here.
        /// </summary>
        public bool TryGetStreamer(Guid instanceId, bool localOnly, out IVideoStreamer videoStreamer)
        {
            return m_activeStreamers.TryGetValue(instanceId, out videoStreamer);
        }

        public bool TryRemoveStreamer(Guid instanceId, out IVideoStreamer videoStreamer)
        {
            return m_activeStreamers.TryRemove(instanceId, out videoStreamer);
        }

        private IVideoStreamer GetAndInitializeStreamer(Guid instanceId, MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort, CultureInfo userCulture, IStreamerEventListener streamerEventListener)
        {
            Tuple<IVideoStreamer, DateTime> pendingStreamer;
            // The entry is read without being removed, so the streamer stays pending while
            // Initialize and the caller's Start run.
            m_pendingStreamers.TryGetValue(instanceId, out pendingStreamer);

            var streamer = pendingStreamer.Item1;
            streamer.Initialize(queue, startVideoStreamingActionPort, userCulture, streamerEventListener);

            return streamer;
        }

        private void SetStreamerToActive(Guid instanceId)
        {
            Tuple<IVideoStreamer, DateTime> pendingStreamer;
            m_pendingStreamers.TryRemove(instanceId, out pendingStreamer);
            // Removal comes before the add, so for a moment the streamer is in neither map; the
            // removed tuple supplies the streamer that is made active.
            m_activeStreamers.TryAdd(instanceId, pendingStreamer.Item1);
        }
    }
}
