using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk.Media;
using System.Collections.Generic;
using Lantedor.Diagnostics.Logging;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Playback manager for one video source
    /// </summary>
    /// <remarks>
    /// Instance lifespan = Hosted video source
    /// </remarks>
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords")]
    internal class PlaybackManager : IPlaybackManager, IDisposable
    {
        #region Fields

        //All message must be send to this queue
        private readonly MessageQueue m_mainQueue;

        /// <summary>
        /// Signalled once the SDK has reported its sequence list; SetTimeLineRange parks one seek
        /// on it, so that seek runs only after the new range's sequences are known.
        /// </summary>
        private readonly MessagePort<EmptyValue> m_playbackReadyPort = new MessagePort<EmptyValue>();
        private bool m_disposed;

        //The list action 
        private readonly Queue<PlaybackActionNotification> m_queuePlaybackAction = new Queue<PlaybackActionNotification>();

        //notification port for the PlaybackAction 
        private readonly MessagePort<EmptyValue> m_runPlaybackActionPort = new MessagePort<EmptyValue>();

        private ILogger m_logger;

        /// <summary>
        /// Guards LastSeek so a jump reads it whole while ResetLastSeek may clear it from outside
        /// the playback queue.
        /// </summary>
        private readonly Object m_lastSeekLock = new Object();
        
        private Lantedor.Sdk.Media.VideoSourceFilterBase m_sdkVideoSource;

        //so seek should wait before exect another action
        private bool m_videoSequenceListRetreivedAtLeastOnce;

        private IPlaybackVideoSource m_videoSource;

        /// <summary>
        /// Starts true so the first action runs at once; false only while a time line range change
        /// is waiting for the sequence list.
        /// </summary>
        private bool m_readyForPlayback = true;
        
        /// <summary>
        /// LastSeek is the last position sided by seek command. It will be reset to
        /// null by let say, LiveManager. This will be used for the msg coming from client to
        /// absolutely know where in the movie we are in case we move to MTW instead of reading things too strangely
        /// </summary>
        public DateTime? LastSeek { get; set; }

        #region Constants
        /// <summary>
        /// Gaps up to this length are jumped back over when seeking before a gap; longer gaps send
        /// the target forward to the next sequence instead.
        /// </summary>
        internal static readonly TimeSpan MaxGapJumpBack = TimeSpan.FromHours(2);
        #endregion

        #endregion

        #region .ctor
        /// <summary>
        /// Handlers run exclusively on the main queue, so playback actions never overlap with each
        /// other.
        /// </summary>
        public PlaybackManager(MessageQueue mainQueue, Lantedor.Sdk.Media.VideoSourceFilterBase sdkVideoSource, IPlaybackVideoSource videoSource, Guid instanceId)
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(
                this,
                string.Format(CultureInfo.InvariantCulture, "PlaybackManager for instance id {0} and camera {1}", instanceId, videoSource.CameraName));

            m_mainQueue = mainQueue;
            m_sdkVideoSource = sdkVideoSource;
            m_videoSource = videoSource;

            // Detached in Dispose; without that the SDK source would keep this manager alive and
            // keep calling it.
            m_sdkVideoSource.PlaybackSequenceListRetreived += OnPlaybackSequenceListRetreived;

            MessageDispatcher.ActivateExclusiveHandlers(mainQueue, MessageHandler.Set(m_runPlaybackActionPort, OnDoPlaybackAction));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose SDK video source and remove a few event handlers
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_sdkVideoSource != null)
                    {
                        m_sdkVideoSource.PlaybackSequenceListRetreived -= OnPlaybackSequenceListRetreived;
                        m_sdkVideoSource = null;
                    }

                    m_videoSource = null;

                    if (m_queuePlaybackAction != null)
                    {
                        m_queuePlaybackAction.Clear();
                    }

                    if (m_logger != null)
                    {
                        m_logger.Dispose();
                        m_logger = null;
                    }
                }
            }

            // Set outside the disposing branch so a second Dispose call does nothing.
            m_disposed = true;
        }

        public void ResetLastSeek()
        {
            lock (m_lastSeekLock)
            {
                LastSeek = null;
            }
        }

        /// <summary>
        /// Launch actions. So some work only sdk side the others, interaction with VideoHostedVideoSource...
        /// </summary>
        /// <param name="uselessParam"></param>
        private void OnDoPlaybackAction(EmptyValue uselessParam)
        {
            // While a range change is pending, queued actions stay in the queue; the seek callback
            // posts the run port again once ready.
            if (!m_readyForPlayback || m_sdkVideoSource == null)
            {
                return;
            }

            // dequeue the item, masquerade with variable to avoid unwanted exception
            PlaybackActionNotification message;
            lock (m_queuePlaybackAction)
            {
                if (m_queuePlaybackAction.Count == 0)
                {
                    return;
                }
                message = m_queuePlaybackAction.Dequeue();
            }

            //Interpret the control type
            switch (message.VideoControlType)
            {
                case VideoControlType.Pause:
                    Pause();
                    break;
                case VideoControlType.Play:
                    Play();
                    break;
                case VideoControlType.Backward:
                {
                    JumpBack(VideoSourceCache.SeekTimeSpan);
                }
                break;
                case VideoControlType.Forward:
                    JumpForward(VideoSourceCache.SeekTimeSpan);
                    break;
                case VideoControlType.GoTo:
                    var parameter = (DateTime)message.Parameter;
                    GoToDateTime(parameter, false); // this is a regular goto, seekBeforeGap == false for this case
                    break;
                default:
                    break;
            }

            // Re-posts itself so the next queued action runs; with an empty queue the next call
            // returns at the count check.
            m_runPlaybackActionPort.Post(EmptyValue.SharedInstance);
        }

        private void OnPlaybackSequenceListRetreived(object sender, EventArgs eventArgs)
        {
            if (m_logger != null && m_logger.IsInformationEnabled)
            {
                var debug = new StringBuilder();
                debug.AppendLine("OnPlaybackSequenceListRetreived");

                if (m_videoSource != null && m_videoSource.PlaybackSequences != null)
                {
                    foreach (var sequence in m_videoSource.PlaybackSequences.ToList())
                    {
                        debug.AppendLine(string.Format("     Sequence: {0} - {1}", sequence.StartTime.ToString("G"), sequence.EndTime.ToString("G")));
                    }
                }

                m_logger.TraceInformation(debug.ToString());
            }
            

            // Lets GoToDateTime seek directly instead of first asking for a new time line range.
            m_videoSequenceListRetreivedAtLeastOnce = true;
            m_playbackReadyPort.Post(EmptyValue.SharedInstance);
        }

        #region public void AdjustTimeLineRangeIfNecessary(DateTime frameTime)

        /// <summary>
        /// Called per frame; when the frame falls outside the loaded range, a new 12 hour window
        /// around it is requested.
        /// </summary>
        public void AdjustTimeLineRangeIfNecessary(DateTime frameTime)
        {
            if (!m_sdkVideoSource.TimeLineRange.ContainsTime(frameTime))
            {
                SetTimeLineRange(frameTime, () => { m_readyForPlayback = true; m_runPlaybackActionPort.Post(EmptyValue.SharedInstance); });
            }
        }
        
        #endregion

        public void EnqueuePlaybackAction(PlaybackActionNotification message)
        {
            lock (m_queuePlaybackAction)
            {
                m_queuePlaybackAction.Enqueue(message);
                // Posts only on the empty-to-one transition; when more are queued the handler
                // chain is already running and re-posts after each action.
                if (m_queuePlaybackAction.Count == 1)
                {
                    m_runPlaybackActionPort.Post(EmptyValue.SharedInstance);
                }
            }
        }

        #region static DateTime AdjustSeekTimeIfNecessary(...)

        /// <summary>
        /// Internal check. This algorithm was decided to be used for both HTW and PLM. 
        /// Eventually upon gap there is another algo. This is an internal method for unittest
        /// </summary>
        /// <param name="defaultTargetTime">should always be in UTC</param>
        /// <param name="playbackSequences">range for the video</param>
        /// <param name="seekTimeSpan"></param>
        /// <param name="seekBeforeGap">true, search for the max of the gap as well</param>
        /// <returns>the adjusted target time</returns>
        internal static DateTime AdjustSeekTimeIfNecessary(DateTime defaultTargetTime, ReadOnlyCollection<DateTimeRange> playbackSequences,
            TimeSpan seekTimeSpan, bool seekBeforeGap)
        {
            DateTime playbackTargetTimeUtc = defaultTargetTime;

            DateTimeRange previousSequence = null;
            // One-based so that it equals playbackSequences.Count on the last sequence.
            int currentIndex = 1;
            foreach (DateTimeRange sequence in playbackSequences)
            {
                // Sequences are walked in order; the first match stops the search and the target
                // stays unchanged.
                if (sequence.ContainsTime(playbackTargetTimeUtc))
                {
                    //Sequence is in the range, no need to adjust
                    break;
                }

                if (previousSequence == null)
                {
                    // A target before the first sequence is moved to the archive start. Example:
                    // target 07:50, first sequence 08:00-09:00, result 08:00.
                    if (playbackTargetTimeUtc < sequence.StartTime)
                    {
                        //The beginning of the archive
                        
                        // the sequence.StartTime doesn't have the KindUTC property specified it seems.
                        // make a new one from its ticks for sure
                        playbackTargetTimeUtc = new DateTime(sequence.StartTime.Ticks, DateTimeKind.Utc);
                        break;
                    }
                }
                else if (playbackTargetTimeUtc < sequence.StartTime && playbackTargetTimeUtc > previousSequence.EndTime)
                {
                    if (seekBeforeGap)
                    {
                        //When a small gap is reached, we send the user before the gap
                        if (playbackTargetTimeUtc - previousSequence.EndTime <= MaxGapJumpBack)
                        {
                            var endTime = previousSequence.EndTime - seekTimeSpan;
                            playbackTargetTimeUtc = new DateTime(endTime.Ticks, DateTimeKind.Utc);
                            break;
                        }
                        else
                        {
                            var startTime = sequence.StartTime;
                            playbackTargetTimeUtc = new DateTime(startTime.Ticks, DateTimeKind.Utc);
                            break;
                        }
                    }
                    else
                    {
                        //The first frame after a gap
                        var startTime = sequence.StartTime;
                        playbackTargetTimeUtc = new DateTime(startTime.Ticks, DateTimeKind.Utc);
                        break;
                    }
                }

                // Past the end of the last sequence: seek before gap lands seekTimeSpan before its
                // end if the overshoot is at most two hours, otherwise the target is returned as
                // is.
                if (playbackTargetTimeUtc > sequence.EndTime)
                {
                    //We are over the end of the available sequence, check if it's the end of the video archive
                    if (seekBeforeGap && playbackSequences.Count == currentIndex) // if this is the last sequence, trigger this too,
                        // seek before gap means we look forward jump back, not backward jump back
                    {
                        // this should be the last gap in the archive, check if it is jump backable here it is

                        if (playbackTargetTimeUtc - sequence.EndTime <= MaxGapJumpBack)
                        {
                            playbackTargetTimeUtc = new DateTime((sequence.EndTime - seekTimeSpan).Ticks, DateTimeKind.Utc);
                            break;
                        }
                    }
                }

                currentIndex++;
                previousSequence = sequence;
            }

            // Always returned with Kind Utc when changed; unchanged targets keep the kind the
            // caller passed.
            return playbackTargetTimeUtc;
        }
        #endregion

        /// <summary>
        /// Go to the specified time if it's available otherwise go to
        /// the next playable sequence
        /// </summary>
        /// <param name="dateTime">Time to go to (in target FS time zone)</param>
        /// <param name="seekBeforeGap">
        ///     true if we call goto it means that we are jump back/forward to move within the sequence eg: 
        /// if we are jump back into a gap and we know that it is too big we're not going to move backward
        /// but forward instead. so no mater what we only look forward if gap is too big.        
        /// </param>
        private void GoToDateTime(DateTime dateTime, bool seekBeforeGap)
        {
            // Sequences and the SDK seek work in UTC.
            DateTime utcTime = dateTime.ToUniversalTime();

            // Runs either at once or later from the ready port, so it reads utcTime and the fields
            // at run time.
            Action seekAction = () =>
                                {
                                    if(m_sdkVideoSource != null)
                                    {
                                        // The current sequence is reset before seeking so the
                                        // video source does not keep reporting the old one.
                                        lock (m_videoSource.CurrentSequenceLock)
                                        {
                                            m_videoSource.ResetCurrentSequence();
                                        }

                                        var playbackSequences = m_videoSource.PlaybackSequences;

                                        DateTime preSeek = utcTime;

                                        //Internal seeking algorithm to see if we have to adjust the seek according to the video sequences
                                        utcTime = AdjustSeekTimeIfNecessary(utcTime, playbackSequences, VideoSourceCache.SeekTimeSpan, seekBeforeGap);

                                        if (m_logger.IsDebugEnabled)
                                        {
                                            m_logger.TraceDebug(
                                                "Calling seek on video source with time {0}",
                                                utcTime.ToString("G", CultureInfo.InvariantCulture));
                                        }

                                        m_sdkVideoSource.Seek(utcTime);

                                        // Jumps then step from this value instead of the last
                                        // decoded frame time.
                                        LastSeek = utcTime;

                                        if (m_sdkVideoSource.State == PlayerState.OutOfArchive)
                                        {
                                            // raise an OnNoVideoSequenceAvailable
                                            m_videoSource.OnNoVideoSequenceAvailable(utcTime);
                                        }
                                        else if (preSeek != utcTime)
                                        {
                                            // we skipped a sequence, let's play that video again
                                            m_videoSource.OnSkipVideoSequenceDuringSeek();
                                        }
                                    }
                                    // Re-enables the action queue and wakes it, since actions were
                                    // held while this seek was pending.
                                    m_readyForPlayback = true;
                                    m_runPlaybackActionPort.Post(EmptyValue.SharedInstance);
                                };
            //We need to retreive the sequence
            if (m_readyForPlayback && m_videoSequenceListRetreivedAtLeastOnce 
                && m_sdkVideoSource.TimeLineRange != null && m_sdkVideoSource.TimeLineRange.ContainsTime(utcTime))
            {
                seekAction();
            }
            else
            {
                SetTimeLineRange(utcTime, seekAction);
            }
        }

        private void JumpBack(TimeSpan timeSpan)
        {
            DateTime nextTime;

            // LastSeek wins over the last frame time so repeated jumps add up even before new
            // frames arrive.
            lock (m_lastSeekLock)
            {
                if (LastSeek != null)
                {
                    nextTime = LastSeek.Value - timeSpan;
                }
                else
                {
                    nextTime = m_videoSource.LastVideoFrameTime.ToUniversalTime() - timeSpan;
                }
            }
            // True so a jump back into a short gap lands before it rather than after it.
            GoToDateTime(nextTime, true);
        }

        private void JumpForward(TimeSpan timeSpan)
        {
            DateTime nextTime;

            lock (m_lastSeekLock)
            {
                if (LastSeek != null)
                {
                    nextTime = LastSeek.Value + timeSpan;
                }
                else
                {
                    nextTime = m_videoSource.LastVideoFrameTime.ToUniversalTime() + timeSpan;
                }
            }
            GoToDateTime(nextTime, false);
        }

        private void Pause()
        {
            m_logger.TraceDebug("Calling pause on video");
            m_sdkVideoSource.Pause();
        }

        private void Play()
        {
            m_logger.TraceDebug("Calling play on video source source");
            m_sdkVideoSource.ResumePlaying();
        }

        private void SetTimeLineRange(DateTime utcTime, Action seekAction)
        {
            // Holds queued actions until the seek callback clears this flag.
            m_readyForPlayback = false;
            
            // One-shot: only the next ready signal runs this seek, later signals do not repeat it.
            MessageDispatcher.OneCallHandler(m_mainQueue, m_playbackReadyPort, h => seekAction());

            TimeSpan timeSpan = TimeSpan.FromHours(12);

            // Initialize the start time
            DateTime startTime = utcTime.Ticks > timeSpan.Ticks
                                    ? utcTime - timeSpan
                                    : DateTime.MinValue;

            // Initialize the end time
            DateTime endTime = utcTime.Ticks > DateTime.MaxValue.Ticks - timeSpan.Ticks
                                    ? DateTime.MaxValue
                                    : utcTime + TimeSpan.FromHours(12);


            if (m_logger.IsDebugEnabled)
            {
                m_logger.TraceDebug(
                    "Calling set time line range on video source with start time {0}, end time {1}",
                    startTime.ToString("G", CultureInfo.InvariantCulture),
                    endTime.ToString("G", CultureInfo.InvariantCulture));
            }

            m_sdkVideoSource.SetTimeLineRange(startTime, endTime);
        }
    }
}
