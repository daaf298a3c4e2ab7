using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Android.Core
{
    public class PlaybackSeekViewModelWrapper : ViewModelWrapperBase<PlaybackSeekViewModelWrapper>
    {
        /// <summary>
        /// Upper bound on how far past the device's current UTC time a seek may go, allowing for
        /// clock skew between device and server. The setter clamps later values to now plus this
        /// drift.
        /// </summary>
        public static readonly TimeSpan MaxAllowedClockDrift = TimeSpan.FromMinutes(5);
        private readonly double m_availableWidthPixels;
        private readonly Action<DateTime> m_callback;
        private bool m_seekEnabled;
        private DateTime m_seekTimeUtc;
        private TimelineDataQueryResult m_sequenceQueryState;
        private readonly CancellationTokenSource m_timelineDataQueriesCancellation = new CancellationTokenSource();
        private DateTime? m_startInvalidTimeUtc;
        private string m_timezoneAbbr;
        private PlaybackCameraTileViewModel m_viewModel;

        public IViewCommand SeekCommand { get; private set; }

        public bool SeekEnabled
        {
            get => m_seekEnabled;
            set
            {
                m_seekEnabled = value;
                RaisePropertyChanged(nameof(SeekEnabled));
            }
        }

        public DateTime SeekTimeUtc
        {
            get => m_seekTimeUtc;
            set
            {
                var utcNowDrifted = DateTime.UtcNow + MaxAllowedClockDrift;
                // Relabels the ticks as UTC without converting, so a Local or Unspecified value is
                // taken as already being UTC.
                value = new DateTime(value.Ticks, DateTimeKind.Utc);
                if (value > utcNowDrifted)
                    value = utcNowDrifted;

                // On the clamped UTC day, everything after now plus drift is marked invalid. On
                // any other day there is no invalid range.
                if (value.Date == utcNowDrifted.Date)
                    StartInvalidTimeUtc = utcNowDrifted;
                else
                    StartInvalidTimeUtc = null;

                // Compares against the previous seek time before m_seekTimeUtc is overwritten
                // below, so this call must stay ahead of that assignment. Only faults are routed
                // back to the UI thread and reported as an Error state.
                LaunchTimelineDataQueriesIfLocalDayChangedAsync(m_seekTimeUtc, value)
                    .ContinueWith(t =>
                    {
                        var fault = t.Exception;
                        RunOnUiThread(() => OnTimelineDataQueryFault(fault));
                    }, TaskContinuationOptions.OnlyOnFaulted);
                m_seekTimeUtc = value;
                RaisePropertyChanged(nameof(SeekTimeUtc));

                // Runs on each set. A failure is logged and leaves the abbreviation empty rather
                // than stale.
                UpdateTimeZoneAbbrAsync(value)
                    .ContinueWith(t =>
                    {
                        Logger.TraceError(t.Exception);
                        TimeZoneAbbr = string.Empty;
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public TimelineDataQueryResult SequenceQueryState
        {
            get => m_sequenceQueryState;
            set
            {
                // Seeking is allowed once data has arrived, or when the server lacks the service.
                // It is blocked while loading, on error or cancel, and in the initial None state.
                SeekEnabled = (value.State == TimelineDataQueryState.DataAvailable ||
                               value.State == TimelineDataQueryState.ServiceNotProvidedByServer);

                m_sequenceQueryState = value;
                RaisePropertyChanged(nameof(SequenceQueryState));

                // Each entry into InProgress schedules a one-second check. If the query is still
                // InProgress then, the state is promoted to InProgressLengthy.
                if (value.State == TimelineDataQueryState.InProgress)
                {
                    var navigationProvider = NavigationProvider;
                    if (navigationProvider != null)
                    {
                        // The posted callback stays queued on the main looper after the Handler
                        // wrapper is disposed.
                        using (var handler = new Handler(navigationProvider.CurrentContext.MainLooper))
                        {
                            handler.PostDelayed(OnLengthyQueryTimer, 1000);
                        }
                    }
                }
            }
        }

        public DateTime? StartInvalidTimeUtc
        {
            get => m_startInvalidTimeUtc;
            set
            {
                // Raises the change only when null-ness flips or the value actually differs, so
                // repeated seeks within the same time do not notify.
                if (m_startInvalidTimeUtc.HasValue != value.HasValue)
                {
                    m_startInvalidTimeUtc = value;
                    RaisePropertyChanged(nameof(StartInvalidTimeUtc));
                }
                else if (value.HasValue && m_startInvalidTimeUtc.Value != value.Value)
                {
                    m_startInvalidTimeUtc = value;
                    RaisePropertyChanged(nameof(StartInvalidTimeUtc));
                }
            }
        }

        public string TimeZoneAbbr
        {
            get => m_timezoneAbbr;
            set
            {
                m_timezoneAbbr = value;
                RaisePropertyChanged(nameof(TimeZoneAbbr));
            }
        }

        public TimeZoneHelper TimeZoneHelper => m_viewModel.TimeZoneHelper;

        private ILogger Logger => DependencyResolver.Container.Resolve<ILogger>();

        public PlaybackSeekViewModelWrapper(
            INavigationProvider navigationProvider, Camera camera,
            DateTime defaultSeekTimeLocalToDeviceUtc, string cameraSecurityCenterTimezoneId,
            Action<DateTime> callback, double availableWidthPixels)
            : base(navigationProvider)
        {
            m_availableWidthPixels = availableWidthPixels;
            m_callback = callback;
            // Starts in None with no data lists, so UpdateTimelineDataIfReady waits until all
            // three result lists are filled.
            m_sequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.None, DateTime.MinValue, DateTime.MinValue);

            m_viewModel = new PlaybackCameraTileViewModel(camera, new DateTime());
            m_viewModel.CameraTimeZoneId = cameraSecurityCenterTimezoneId;

            // A default DateTime means no seek time was supplied, so the seek starts at the
            // current time.
            if (defaultSeekTimeLocalToDeviceUtc == new DateTime())
                SeekTimeUtc = DateTime.UtcNow;
            else
                SeekTimeUtc = defaultSeekTimeLocalToDeviceUtc;

            SeekCommand = new ViewCommand(Seek);
        }

        protected override void Dispose(bool disposing)
        {
            // The field is cleared before Dispose so that later reads through it see null.
            if (!m_disposed && disposing)
            {
                var vm = m_viewModel;
                m_viewModel = null;
                vm?.Dispose();
                m_timelineDataQueriesCancellation.Cancel();
            }

            base.Dispose(disposing);
        }

        private void OnLengthyQueryTimer()
        {
            if (m_sequenceQueryState.State == TimelineDataQueryState.InProgress)
            {
                m_sequenceQueryState.State = TimelineDataQueryState.InProgressLengthy;
                SequenceQueryState = m_sequenceQueryState;
            }
        }

        /// <summary>
        /// The three completion handlers share one m_sequenceQueryState, and each one fills in only
        /// its own list. A result for another day than the state's query range is dropped.
        /// </summary>
        private void OnQueryBookmarksCompleted(RestApiCommandResult<GetBookmarksCommandResult> result, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            if (utcQueryFrom != m_sequenceQueryState.QueryRangeFromUtc || utcQueryTo != m_sequenceQueryState.QueryRangeToUtc)
                return;
            if (result.Succeeded)
                OnQueryBookmarksRestApiSuccess(result.Result, utcQueryFrom, utcQueryTo);
            else
                OnQueryTimelineDataRestApiFailure(result.Error);
        }

        private void OnQueryBookmarksRestApiSuccess(GetBookmarksCommandResult getBookmarksCommandResult, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            // A null list from the server is replaced with an empty array, because null means "not
            // yet received" to UpdateTimelineDataIfReady.
            if (getBookmarksCommandResult.Bookmarks != null)
                m_sequenceQueryState.Bookmarks = getBookmarksCommandResult.Bookmarks;
            else
                m_sequenceQueryState.Bookmarks = new Bookmark[0];

            UpdateTimelineDataIfReady();
        }

        private void OnQueryCameraPlaybackSequencesCompleted(RestApiCommandResult<CameraPlaybackSequencesCommandResult> result, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            if (utcQueryFrom != m_sequenceQueryState.QueryRangeFromUtc || utcQueryTo != m_sequenceQueryState.QueryRangeToUtc)
                return;
            if (result.Succeeded)
                OnQueryCameraPlaybackSequencesRestApiSuccess(result.Result, utcQueryFrom, utcQueryTo);
            else
                OnQueryTimelineDataRestApiFailure(result.Error);
        }

        private void OnQueryCameraPlaybackSequencesRestApiSuccess(CameraPlaybackSequencesCommandResult cameraPlaybackSequencesCommandResult, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            var availablePlaybackSequences = new List<VideoSequenceTimeRange>();
            // The time ranges of all video sequences are flattened into one list.
            cameraPlaybackSequencesCommandResult.VideoSequences.ForEach(seq => availablePlaybackSequences.AddRange(seq.VideoSequenceTimeRanges));
            m_sequenceQueryState.RecordingSequences = availablePlaybackSequences;

            UpdateTimelineDataIfReady();
        }

        private void OnQueryMotionCompleted(RestApiCommandResult<MotionEventsResult> result, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            if (utcQueryFrom != m_sequenceQueryState.QueryRangeFromUtc || utcQueryTo != m_sequenceQueryState.QueryRangeToUtc)
                return;
            if (result.Succeeded)
                OnQueryMotionRestApiSuccess(result.Result, utcQueryFrom, utcQueryTo);
            else
                OnQueryTimelineDataRestApiFailure(result.Error);
        }

        private void OnQueryMotionRestApiSuccess(MotionEventsResult motionEventsResult, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            if (motionEventsResult.MotionEvents != null)
                m_sequenceQueryState.MotionBlocks = motionEventsResult.MotionEvents;
            else
                m_sequenceQueryState.MotionBlocks = new MotionEvent[0];

            UpdateTimelineDataIfReady();
        }

        private void OnQueryTimelineDataRestApiFailure(Exception exception)
        {
            // NotImplementedException from the REST layer means the server lacks the query, which
            // is shown differently from an error and still allows seeking.
            if (exception is NotImplementedException)
            {
                // The state is replaced with a new result that keeps only the query range, so any
                // partial data is discarded.
                SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.ServiceNotProvidedByServer,
                                                                 m_sequenceQueryState.QueryRangeFromUtc, m_sequenceQueryState.QueryRangeToUtc);
            }
            else
            {
                Logger.TraceError("PlaybackSeekViewModelWrapper -> Rest API error on timeline data query\r\n{0}", exception);
                SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.Error,
                                                                 m_sequenceQueryState.QueryRangeFromUtc, m_sequenceQueryState.QueryRangeToUtc);
            }
        }

        private void OnTimelineDataQueryCanceled()
        {
            m_sequenceQueryState.State = TimelineDataQueryState.Canceled;
            SequenceQueryState = m_sequenceQueryState;
        }

        private void OnTimelineDataQueryFault(AggregateException fault)
        {
            Logger.TraceError("PlaybackSeekViewModelWrapper -> Exception on timeline data query\r\n{0}", fault);
            SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.Error,
                                                             m_sequenceQueryState.QueryRangeFromUtc, m_sequenceQueryState.QueryRangeToUtc);
        }

        /// <summary>
        /// Runs on a task-pool thread. Every outcome is marshalled to the UI thread before it
        /// touches state.
        /// </summary>
        private void ContinuationQueryBookmarks(Task<RestApiCommandResult<GetBookmarksCommandResult>> task, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            if (task.IsFaulted)
            {
                var fault = task.Exception;
                RunOnUiThread(() => OnTimelineDataQueryFault(fault));
            }
            else if (task.IsCanceled)
            {
                RunOnUiThread(OnTimelineDataQueryCanceled);
            }
            else
            {
                var result = task.Result;
                RunOnUiThread(() => OnQueryBookmarksCompleted(result, utcQueryFrom, utcQueryTo));
            }
        }

        private void ContinuationQueryCameraPlaybackSequences(Task<RestApiCommandResult<CameraPlaybackSequencesCommandResult>> task, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            if (task.IsFaulted)
            {
                var fault = task.Exception;
                RunOnUiThread(() => OnTimelineDataQueryFault(fault));
            }
            else if (task.IsCanceled)
            {
                RunOnUiThread(OnTimelineDataQueryCanceled);
            }
            else
            {
                var result = task.Result;
                RunOnUiThread(() => OnQueryCameraPlaybackSequencesCompleted(result, utcQueryFrom, utcQueryTo));
            }
        }

        private void ContinuationQueryMotion(Task<RestApiCommandResult<MotionEventsResult>> task, DateTime utcQueryFrom, DateTime utcQueryTo)
        {
            if (task.IsFaulted)
            {
                var fault = task.Exception;
                RunOnUiThread(() => OnTimelineDataQueryFault(fault));
            }
            else if (task.IsCanceled)
            {
                RunOnUiThread(OnTimelineDataQueryCanceled);
            }
            else
            {
                var result = task.Result;
                RunOnUiThread(() => OnQueryMotionCompleted(result, utcQueryFrom, utcQueryTo));
            }
        }

        private void LaunchBookmarkQuery(DateTime utcRecordingQueryStart, DateTime utcRecordingQueryEnd)
        {
            if (m_viewModel.BookmarkQueryAvailable)
            {
                RunOnUiThread(() =>
                {
                    m_viewModel.QueryBookmarksAsync(utcRecordingQueryStart, utcRecordingQueryEnd, m_timelineDataQueriesCancellation.Token)
                               .ContinueWith(t => ContinuationQueryBookmarks(t, utcRecordingQueryStart, utcRecordingQueryEnd));

                    // Whichever of the three launches for a day runs first sets InProgress for that
                    // day. The others leave the state alone so the pending one-second promotion to
                    // Lengthy is not restarted.
                    if ((m_sequenceQueryState.State != TimelineDataQueryState.InProgress && m_sequenceQueryState.State != TimelineDataQueryState.InProgressLengthy) || m_sequenceQueryState.QueryRangeFromUtc != utcRecordingQueryStart)
                        SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.InProgress, utcRecordingQueryStart, utcRecordingQueryEnd);
                });
            }
            else
            {
                Logger.TraceWarning("The connected server does not support bookmark query");
                // Set directly, not on the UI thread. This overwrites any InProgress state that a
                // previous launch set.
                SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.ServiceNotProvidedByServer, utcRecordingQueryStart, utcRecordingQueryEnd);
            }
        }

        private void LaunchCameraPlaybackSequences(DateTime utcRecordingQueryStart, DateTime utcRecordingQueryEnd, TimeSpan precision)
        {
            // The precision passed in is overridden, so queries always use one second.
            precision = TimeSpan.FromSeconds(1);
            if (m_viewModel.CameraSequencesCapabilityAvailable)
            {
                RunOnUiThread(() =>
                {
                    m_viewModel.QueryCameraPlaybackSequencesAsync(utcRecordingQueryStart, utcRecordingQueryEnd, precision, m_timelineDataQueriesCancellation.Token)
                               .ContinueWith(t => ContinuationQueryCameraPlaybackSequences(t, utcRecordingQueryStart, utcRecordingQueryEnd));

                    if ((m_sequenceQueryState.State != TimelineDataQueryState.InProgress && m_sequenceQueryState.State != TimelineDataQueryState.InProgressLengthy) || m_sequenceQueryState.QueryRangeFromUtc != utcRecordingQueryStart)
                        SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.InProgress, utcRecordingQueryStart, utcRecordingQueryEnd);
                });
            }
            else
            {
                Logger.TraceWarning("The connected server does not support camera playback sequences query");
                SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.ServiceNotProvidedByServer, utcRecordingQueryStart, utcRecordingQueryEnd);
            }
        }

        private void LaunchMotionQuery(DateTime utcRecordingQueryStart, DateTime utcRecordingQueryEnd, TimeSpan precision)
        {
            precision = TimeSpan.FromSeconds(1);
            if (m_viewModel.MotionEventsAvailable)
            {
                RunOnUiThread(() =>
                {
                    m_viewModel.QueryMotionEventsAsync(utcRecordingQueryStart, utcRecordingQueryEnd, precision, m_timelineDataQueriesCancellation.Token)
                               .ContinueWith(t => ContinuationQueryMotion(t, utcRecordingQueryStart, utcRecordingQueryEnd));

                    if ((m_sequenceQueryState.State != TimelineDataQueryState.InProgress && m_sequenceQueryState.State != TimelineDataQueryState.InProgressLengthy) || m_sequenceQueryState.QueryRangeFromUtc != utcRecordingQueryStart)
                        SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.InProgress, utcRecordingQueryStart, utcRecordingQueryEnd);
                });
            }
            else
            {
                Logger.TraceWarning("The connected server does not support camera playback sequences query");
                SequenceQueryState = new TimelineDataQueryResult(TimelineDataQueryState.ServiceNotProvidedByServer, utcRecordingQueryStart, utcRecordingQueryEnd);
            }
        }

        /// <summary>
        /// Queries are sent only when the seek moves to a different local day of the camera. The
        /// first call always queries, since the previous time is the default value.
        /// </summary>
        private async Task LaunchTimelineDataQueriesIfLocalDayChangedAsync(DateTime previousUtc, DateTime newUtc)
        {
            var tzHelper = TimeZoneHelper;

            var previousLocal = default(DateTime);
            if (previousUtc != default(DateTime))
                previousLocal = await tzHelper.ConvertToEntityLocalAsync(previousUtc);

            var newLocal = await tzHelper.ConvertToEntityLocalAsync(newUtc);

            if (previousLocal.Year != newLocal.Year || previousLocal.Month != newLocal.Month || previousLocal.Day != newLocal.Day)
            {
                // The day runs from local midnight to the next local midnight, converted to UTC.
                // Across a time-zone shift the range may be 23 or 25 hours long.
                var localDayStart = new DateTime(newLocal.Year, newLocal.Month, newLocal.Day);
                var startQueryUtc = await tzHelper.ConvertToUtcAsync(localDayStart);
                var endQueryUtc = await tzHelper.ConvertToUtcAsync(localDayStart.AddDays(1));
                // Precision is milliseconds per pixel. For example, a 24-hour day (86,400,000 ms)
                // over 1,080 px gives 80,000 ms. The launch methods then override this value.
                var precision = TimeSpan.FromMilliseconds((endQueryUtc - startQueryUtc).TotalMilliseconds/m_availableWidthPixels);
                LaunchCameraPlaybackSequences(startQueryUtc, endQueryUtc, precision);
                LaunchMotionQuery(startQueryUtc, endQueryUtc, precision);
                LaunchBookmarkQuery(startQueryUtc, endQueryUtc);
            }
        }

        private void Seek()
        {
            m_callback?.Invoke(SeekTimeUtc);
            NavigationProvider.NavigateBack();
        }

        /// <summary>
        /// Data becomes available only while the query is still pending and all three lists are
        /// non-null. Late results after Error, Canceled or ServiceNotProvidedByServer are ignored.
        /// </summary>
        private void UpdateTimelineDataIfReady()
        {
            if (m_sequenceQueryState.State == TimelineDataQueryState.None ||
                m_sequenceQueryState.State == TimelineDataQueryState.InProgress ||
                m_sequenceQueryState.State == TimelineDataQueryState.InProgressLengthy)
                if (m_sequenceQueryState.MotionBlocks != null &&
                    m_sequenceQueryState.RecordingSequences != null &&
                    m_sequenceQueryState.Bookmarks != null)
                {
                    m_sequenceQueryState.State = TimelineDataQueryState.DataAvailable;
                    SequenceQueryState = m_sequenceQueryState;
                }
        }

        private async Task UpdateTimeZoneAbbrAsync(DateTime seekUtc)
        {
            var timezoneAbbrNullable = await TimeZoneHelper.GetTimezoneAbbreviationFromUtcAsync(seekUtc);

            if (timezoneAbbrNullable != null)
            {
                // The helper's "n/a" result, in any case, is shown as blank.
                if (timezoneAbbrNullable.Equals("n/a", StringComparison.OrdinalIgnoreCase))
                    TimeZoneAbbr = string.Empty;
                else
                    TimeZoneAbbr = timezoneAbbrNullable;
            }
            else
                TimeZoneAbbr = string.Empty;
        }
    }
}
