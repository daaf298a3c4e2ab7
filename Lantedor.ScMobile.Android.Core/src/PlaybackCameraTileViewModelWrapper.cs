using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Android.Core {
    /// <summary>
    /// Playback tile wrapper: drives pause, resume, jump and seek on the attached
    /// PlaybackCameraTileViewModel, keeps the timestamp text in the camera's time zone, and gathers
    /// recording, motion and bookmark data for the timeline. IsLive is always false for this tile.
    /// </summary>
    public class PlaybackCameraTileViewModelWrapper : CameraTileViewModelWrapper, IPlaybackCameraTileViewModelWrapper, ITileViewModelWrapper {
        private const string EmptyTimestamp = "----/--/-- --:--:--";
        private Handler m_androidLoopHandler;
        private CancellationTokenSource m_cancellationTokenTimelineQueries;
        private string m_timestampText = EmptyTimestamp;
        private ILiveOverviewViewModelWrapper m_liveOverviewViewModelWrapper;
        private bool m_timelineCursorMovementInProgress;
        private TimelineDataQueryResult m_timelineDataQueryState;
        private bool m_timelineVisible;

        private PlaybackCameraTileViewModel InternalModel { get { return (PlaybackCameraTileViewModel)ViewModel; } }

        public IViewCommand ClearTileCommand { get; private set; }

        public IViewCommand DisplayPlaybackSeekDialogCommand { get; private set; }

        public IViewCommand GotoLiveCommand { get; private set; }

        public bool IsLive { get { return false; } }

        public bool IsPaused { get; set; }

        public IViewCommand JumpBackCommand { get; private set; }

        public IViewCommand JumpForwardCommand { get; private set; }

        public DateTimeInformation LastSeekTime { get { return InternalModel.LastSeekTime; } }

        public bool LiveOverviewEnabled { get { return LiveOverviewViewModel != null; } }

        public ILiveOverviewViewModelWrapper LiveOverviewViewModel { get; private set; }

        public IEntity OriginalEntity { get; set; }

        public IViewCommand PauseCommand { get; private set; }

        public IViewCommand ResumeCommand { get; private set; }

        public IViewCommand SaveSnapshotCommand { get; private set; }

        public IViewCommand StartDigitalZoomCommand { get; private set; }

        public TimelineDataQueryResult TimelineDataRequestState {
            get { return m_timelineDataQueryState; }
            private set {
                m_timelineDataQueryState = value; RaisePropertyChanged("TimelineDataRequestState");
                if (value.State == TimelineDataQueryState.InProgress) {
                    // Only the InProgress state arms the timer. OnLengthyQueryTimer then moves it
                    // to InProgressLengthy, and because that state does not match here, the timer
                    // is not posted again. If a query is still running after one second, the UI
                    // can show a "still loading" hint.
                    m_androidLoopHandler.PostDelayed(OnLengthyQueryTimer, 1000); // 1 second timer
                }
            }
        }

        public bool TimelineVisible {
            get { return m_timelineVisible; }
            set { m_timelineVisible = value; RaisePropertyChanged("TimelineVisible"); }
        }

        public string TimestampText {
            get { return m_timestampText; }
            // A null or empty value shows the dashed placeholder, so the text never goes blank.
            protected set { m_timestampText = string.IsNullOrEmpty(value) ? EmptyTimestamp : value; RaisePropertyChanged("TimestampText"); }
        }

        public IViewCommand ToggleDisplayLiveOverview { get; private set; }

        public PlaybackCameraTileViewModelWrapper(INavigationProvider navigationProvider, CameraSelectionProperties cameraSelectionProperty, IMessageBus requestBus)
            : base(navigationProvider, cameraSelectionProperty, requestBus) {
            // The state starts as None with default ranges and null data lists.
            // UpdateTimelineDataIfReady relies on these nulls to know that no result has arrived
            // yet.
            m_timelineDataQueryState = new TimelineDataQueryResult(TimelineDataQueryState.None, new DateTime(), new DateTime());

            // The handler is bound to the main looper, so the lengthy-query timer always runs on
            // the UI thread whatever thread set the state.
            m_androidLoopHandler = new Handler(navigationProvider.CurrentContext.MainLooper);

            JumpBackCommand = new ViewCommand(OnJumpBackCommand);
            JumpForwardCommand = new ViewCommand(OnJumpForwardCommand);
            PauseCommand = new ViewCommand(OnPauseCommand);
            ResumeCommand = new ViewCommand(OnResumeCommand);
            ClearTileCommand = new ViewCommand(OnClearTileCommand);
            GotoLiveCommand = new ViewCommand(OnGotoLiveCommand);
            DisplayPlaybackSeekDialogCommand = new ViewCommand(OnDisplayPlaybackSeekDialogCommand);
            SaveSnapshotCommand = new ViewCommand(OnSaveSnapshotCommand);
            StartDigitalZoomCommand = new ViewCommand(OnStartDigitalZoomCommand);
        }

        public event EventHandler VideoSequenceSkippedEvent;

        /// <summary>
        /// Routes timeline gestures. While the cursor moves, the text follows the cursor instead of
        /// the video. On release the tile seeks there, and on cancel the text returns to the video
        /// frame time.
        /// </summary>
        public void OnTimelineCursorMotion(TimelineEventArgs.TimelineAction timelineAction, DateTime cursorPositionUtc) {
            switch (timelineAction) {
                case TimelineEventArgs.TimelineAction.CursorMoving:
                    OnTimeLineCursorMoving(cursorPositionUtc);
                    break;

                case TimelineEventArgs.TimelineAction.CursorReleased:
                    OnTimeLineCursorReleased(cursorPositionUtc);
                    break;

                case TimelineEventArgs.TimelineAction.Cancelled:
                    OnTimeLineCursorCancelled();
                    break;
            }
        }

        protected override void OnFrameReceivedEventSpecific(VideoFrameData videoFrameData) {
            // While the user drags the timeline cursor, incoming frames must not overwrite the
            // cursor time shown in the text.
            if (!m_timelineCursorMovementInProgress) {
                UpdateTimestampTextFromVideoFrame(videoFrameData);
            }
        }

        protected override void OnStartDigitalZoomCommand() {
            Logger.TraceDebug("Start digital zoom for camera {0}", Entity.Guid);

            var viewModelWrapper = LiveOverviewViewModel as CameraTileViewModelWrapper;
            // The live overview model is detached first so it can be relayed to the digital zoom
            // view together with this tile's own model.
            var viewModelLiveOverview = viewModelWrapper?.DetachViewModel();

            // viewModelLiveOverview can be null if LiveOverview is for legacy camera. There
            // is no video surface for this kind of view. Legacy camera stream is not sent
            // to mobile client but instead the result of edge transcoding (jpeg pictures)
            if (viewModelLiveOverview != null) {
                var objectRelay = DependencyResolver.Container.Resolve<IObjectRelay>();
                // The relay entry is registered with a value of 15 so the zoom view can pick up
                // the overview model.
                ObjectRelayHelper.RegisterCameraTileViewModel(objectRelay, viewModelLiveOverview, 15);
            }

            // Detaching also cancels pending timeline queries and unhooks model events; see
            // DetachViewModel.
            var viewModel = DetachViewModel();

            RequestBus.Publish(new DigitalZoomOnEvent(this, viewModel, CameraSelectionProperty, LiveOverviewEnabled));
        }

        private void OnBufferingProgressEvent(object sender, BufferingProgressEventArgs bufferingProgressEventArgs) {
            RaiseExplicitPropertyChanged(nameof(StateType));
            RaiseExplicitPropertyChanged(nameof(State));
        }

        private void OnClearTileCommand() {
            // From full screen or zoom, closing just unselects the entity. From the normal grid,
            // the tile switches back to live on the same camera, without the flag that GotoLive
            // passes.
            if (FullScreen || DigitalZoom) {
                // If in "FullScreen" mode (not normal), we just need to go back to live overview
                RequestBus.Publish(new EntityUnselectedEvent(this, Entity));
            }
            else {
                var camera = Entity as Camera;
                // The original entity, when it is a Camera, is preferred. Otherwise the current
                // camera is used.
                var originalEntity = OriginalEntity as Camera ?? camera;
                RequestBus.Publish(new SwitchToLiveEvent(this, originalEntity, camera, Guid.Empty, false));
            }
        }

        private void OnDisplayPlaybackSeekDialogCommand() {
            if (ViewModel == null) {
                Logger.TraceError("OnDisplayPlaybackSeekDialogCommand playback CameraTileViewModel is null ");
            }
            else {
                // Servers that provide time zone info get the newer seek dialog, which works in
                // UTC plus a zone id. Older servers get a camera-local time instead.
                if (ViewModel.ServerSideTimeZoneInfoAvailable) {
                    OnDisplayPlaybackSeekDialogCommand_MobileServer1_3();
                }
                else {
                    OnDisplayPlaybackSeekDialogCommand_OlderMobileServer();
                }
            }
        }

        private void OnDisplayPlaybackSeekDialogCommand_MobileServer1_3() {
            var cameraTimeZoneId = ViewModel.CameraTimeZoneId;
            // Without a camera time zone id, the newer dialog cannot convert times, so the command
            // does nothing.
            if (string.IsNullOrEmpty(cameraTimeZoneId)) {
                return;
            }
            var key = Guid.NewGuid().ToString();
            // The dialog returns the chosen time through this relayed callback, which it finds by
            // the GUID key.
            DependencyResolver.Container.Resolve<IObjectRelay>().Register<Action<DateTime>>(key, OnPlaybackSeekResult, 15);
            var listParams = new List<IntentParameter> {
                new IntentParameter(IntentParameterType.SerializedEntity, EntityModelSerializationHelper.XmlSerialize(Entity)),
                new IntentParameter(IntentParameterType.RelayedObjectKey, key),
                new IntentParameter(IntentParameterType.FrameTimeServerSideTimezoneId, cameraTimeZoneId)
            };

            // The starting time is chosen in this order: the last frame time, then the last seek
            // time, then the current UTC time.
            var frameTimestampUtc = DateTime.UtcNow; // Default value: Use current time if no frame or seeking

            // If a video surface has been attached to view model, we can query the current time of the video
            var frameTimeInformation = InternalModel.LastReceivedFrameTimeInformation;
            if (frameTimeInformation != null) {
                frameTimestampUtc = frameTimeInformation.FrameTimestamp;
            }
            else {
                // Video surface is not attached, we must use last seek time (e.g. user clicked on playback button without
                // previously performing any kind of playback).
                var lastSeekTime = InternalModel.LastSeekTime;
                if (lastSeekTime != null) {
                    frameTimestampUtc = lastSeekTime.DateTime;
                }
            }

            listParams.Add(new IntentParameter(IntentParameterType.FrameTimeUtc,
                frameTimestampUtc.ToString("s", CultureInfo.InvariantCulture)));

            // The converted local time is not used. The conversion only gates navigation, so a
            // failed conversion is logged and no dialog opens.
            ViewModel.TimeZoneHelper.ConvertToEntityLocalAsync(frameTimestampUtc)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Logger.TraceError(t.Exception);
                    }
                    else if (!t.IsCanceled)
                    {
                        // The continuation runs off the UI thread, and activity navigation has to
                        // happen on the UI thread.
                        RunOnUiThread(() =>
                        {
                            NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().PlaybackSeekType, listParams, false);
                        });
                    }
                });
        }

        private void OnDisplayPlaybackSeekDialogCommand_OlderMobileServer() {
            var key = Guid.NewGuid().ToString();
            DependencyResolver.Container.Resolve<IObjectRelay>().Register<Action<DateTime>>(key, OnPlaybackSeekResult, 15);
            var intentParams = new List<IntentParameter> {
                new IntentParameter(IntentParameterType.SerializedEntity, EntityModelSerializationHelper.XmlSerialize(Entity)),
                new IntentParameter(IntentParameterType.RelayedObjectKey, key),
            };
            // The frame's UTC time, offset and zone, as the live tile hands them to the dialog; with no frame yet the
            // dialog starts at the device's time.
            var time = InternalModel.LastReceivedFrameTimeInformation;
            if (time != null) {
                intentParams.Add(new IntentParameter(IntentParameterType.FrameTimeInformation, FrameTime.From(time).XmlSerialize()));
            }
            NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().OldPlaybackSeekType, intentParams, false);
        }

        private void OnGotoLiveCommand() {
            var camera = Entity as Camera;
            var originalEntity = OriginalEntity as Camera ?? camera;
            // This is the same as clearing the tile, but with the flag set to true.
            RequestBus.Publish(new SwitchToLiveEvent(this, originalEntity, camera, Guid.Empty, true));
        }

        private void OnJumpBackCommand() {
            JumpBack(DefaultJumpBackForwardTime);
        }

        private void OnJumpForwardCommand() {
            JumpForward(DefaultJumpBackForwardTime);
        }

        private void OnLengthyQueryTimer() {
            if (m_timelineDataQueryState.State == TimelineDataQueryState.InProgress) {
                // The same object is reassigned so the property setter raises a change event
                // without restarting the timer.
                m_timelineDataQueryState.State = TimelineDataQueryState.InProgressLengthy;
                TimelineDataRequestState = m_timelineDataQueryState;
            }
        }

        private void OnPauseCommand() {
            // Change status right away, don't wait for ack from server
            IsPaused = true;
            InternalModel.Pause().ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnPlaybackSeekResult(DateTime seekTimeUtc) {
            // Seek to specified time
            if (m_disposed) {
                return;
            }

            var model = InternalModel;
            if (model != null) {
                // This Seek overload differs from the one the timeline uses; its flags are both
                // false here.
                model.Seek(false, seekTimeUtc, false)
                    .ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                VideoSeekRequestSentEvent?.Invoke(this, seekTimeUtc);
            }
        }

        private void OnQueryBookmarksCompleted(RestApiCommandResult<GetBookmarksCommandResult> result, DateTime startUtc, DateTime endUtc) {
            if (result.Succeeded) {
                OnQueryBookmarksRestApiSuccess(result.Result, startUtc, endUtc);
            }
            else {
                OnQueryTimelineDataRestApiFailure(result.Error);
            }
        }

        private void OnQueryBookmarksRestApiSuccess(GetBookmarksCommandResult result, DateTime startUtc, DateTime endUtc) {
            if (startUtc != m_timelineDataQueryState.QueryRangeFromUtc || endUtc != m_timelineDataQueryState.QueryRangeToUtc) {
                return;
            }
            // A null list becomes empty rather than staying null. Null means "not yet received" in
            // UpdateTimelineDataIfReady, so without this the state would never reach
            // DataAvailable.
            if (result.Bookmarks != null) {
                m_timelineDataQueryState.Bookmarks = result.Bookmarks;
            }
            else {
                m_timelineDataQueryState.Bookmarks = new Bookmark[0];
            }
            UpdateTimelineDataIfReady();
        }

        private void OnQueryCameraPlaybackSequencesCompleted(RestApiCommandResult<CameraPlaybackSequencesCommandResult> result, DateTime utcQueryFrom, DateTime utcQueryTo) {
            if (result.Succeeded) {
                OnQueryCameraPlaybackSequencesRestApiSuccess(result.Result, utcQueryFrom, utcQueryTo);
            }
            else {
                OnQueryTimelineDataRestApiFailure(result.Error);
            }
        }

        private void OnQueryCameraPlaybackSequencesRestApiSuccess(CameraPlaybackSequencesCommandResult cameraPlaybackSequencesCommandResult, DateTime utcQueryFrom, DateTime utcQueryTo) {
            if (utcQueryFrom != m_timelineDataQueryState.QueryRangeFromUtc || utcQueryTo != m_timelineDataQueryState.QueryRangeToUtc) {
                return;
            }
            var availablePlaybackSequences = new List<VideoSequenceTimeRange>();
            // The time ranges of all video sequences are flattened into one list. They are not
            // merged here.
            cameraPlaybackSequencesCommandResult.VideoSequences.ForEach(vs => availablePlaybackSequences.AddRange(vs.VideoSequenceTimeRanges));
            m_timelineDataQueryState.RecordingSequences = availablePlaybackSequences;
            UpdateTimelineDataIfReady();
        }

        private void OnQueryMotionEventsCompleted(RestApiCommandResult<MotionEventsResult> result, DateTime startUtc, DateTime endUtc) {
            if (result.Succeeded) {
                OnQueryMotionEventsRestApiSuccess(result.Result, startUtc, endUtc);
            }
            else {
                OnQueryTimelineDataRestApiFailure(result.Error);
            }
        }

        private void OnQueryMotionEventsRestApiSuccess(MotionEventsResult result, DateTime startUtc, DateTime endUtc) {
            if (startUtc != m_timelineDataQueryState.QueryRangeFromUtc || endUtc != m_timelineDataQueryState.QueryRangeToUtc) {
                return;
            }
            if (result.MotionEvents != null) {
                m_timelineDataQueryState.MotionBlocks = result.MotionEvents;
            }
            else {
                m_timelineDataQueryState.MotionBlocks = new MotionEvent[0];
            }
            UpdateTimelineDataIfReady();
        }

        private void OnQueryTimelineDataRestApiFailure(Exception exception) {
            // NotImplementedException marks a server that lacks this service, which the timeline
            // shows differently from an error.
            if (exception is NotImplementedException) {
                TimelineDataRequestState = new TimelineDataQueryResult(TimelineDataQueryState.ServiceNotProvidedByServer, m_timelineDataQueryState.QueryRangeFromUtc,
                    m_timelineDataQueryState.QueryRangeToUtc);
            }
            else if (exception is OperationCanceledException || (exception.InnerException is OperationCanceledException)) {
                // we don't care about that. It needs to be capture though otherwise it ends up as an unhandled exception. 
            }
            else {
                Logger.TraceError("PlaybackCameraTileViewModelWrapper -> Rest API error on timeline data query\r\n{0}", exception.ToString());
                TimelineDataRequestState = new TimelineDataQueryResult(TimelineDataQueryState.Error, m_timelineDataQueryState.QueryRangeFromUtc, m_timelineDataQueryState.QueryRangeToUtc);
            }
        }

        private void OnResumeCommand() {
            // As with pause, the flag changes before the server confirms.
            IsPaused = false;
            InternalModel.Resume().ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnTimeLineCursorCancelled() {
            m_timelineCursorMovementInProgress = false;
            // With no frame given, the text falls back to the last received frame or the last seek
            // time.
            UpdateTimestampTextFromVideoFrame();
        }

        private void OnTimeLineCursorMoving(DateTime cursorPositionUtc) {
            var tzHelper = TimeZoneHelper;
            // Without a time zone helper, the cursor time cannot be shown in camera time, so the
            // drag is ignored and frames keep updating the text.
            if (tzHelper != null) {
                m_timelineCursorMovementInProgress = true;
                UpdateTimestampText(tzHelper, cursorPositionUtc);
            }
        }

        private void OnTimeLineCursorReleased(DateTime cursorPositionUtc) {
            m_timelineCursorMovementInProgress = false;
            // Sub-second ticks are dropped. For example, 10:15:30.750 becomes a seek to 10:15:30
            // UTC.
            var seekTimeUtc = new DateTime(cursorPositionUtc.Year, cursorPositionUtc.Month, cursorPositionUtc.Day, cursorPositionUtc.Hour, cursorPositionUtc.Minute, cursorPositionUtc.Second, DateTimeKind.Utc);
            InternalModel.Seek(seekTimeUtc, false)
                .ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            VideoSeekRequestSentEvent?.Invoke(this, seekTimeUtc);
        }

        private void OnTimelineDataQueryCanceled() {
        }

        private void OnTimelineDataQueryFault(AggregateException fault) {
            if (fault.InnerException is OperationCanceledException) {
                // we don't care about that.
                return;
            }
            Logger.TraceError("PlaybackCameraTileViewModelWrapper -> Exception on timeline data query\r\n{0}", fault.ToString());
            TimelineDataRequestState = new TimelineDataQueryResult(TimelineDataQueryState.Error, m_timelineDataQueryState.QueryRangeFromUtc, m_timelineDataQueryState.QueryRangeToUtc);
        }

        private void OnVideoSequenceSkippedEvent(object sender, VideoSequenceSkippedEventArgs e) {
            var vsSkipped = VideoSequenceSkippedEvent;
            if (vsSkipped != null) {
                NavigationProvider.ExecuteOnUIThread(() => { vsSkipped(this, new EventArgs()); });
            }
        }

        public override CameraTileViewModel DetachViewModel() {
            // The field is cleared before Cancel, so a query started from a cancellation callback
            // does not have its new token disposed here.
            var oldToken = m_cancellationTokenTimelineQueries;
            m_cancellationTokenTimelineQueries = null;
            if (oldToken != null) {
                oldToken.Cancel();
                oldToken.Dispose();
            }
            if (InternalModel != null) {
                InternalModel.BufferingProgressEvent -= OnBufferingProgressEvent;
                InternalModel.VideoSequenceSkippedEvent -= OnVideoSequenceSkippedEvent;
            }
            return base.DetachViewModel();
        }

        public void HideLiveOverview() {
            var wrapper = LiveOverviewViewModel;
            if (wrapper != null) {
                // The property is cleared and the change raised before disposing, so bound views
                // let go of the wrapper before it is torn down.
                LiveOverviewViewModel = null;
                RaiseExplicitPropertyChanged(nameof(LiveOverviewViewModel));
                RaiseExplicitPropertyChanged(nameof(LiveOverviewEnabled));
                wrapper.Dispose();
            }
        }

        public override void InitializeDigitalZoom(DigitalZoomState initData) {
            base.InitializeDigitalZoom(initData);

            if (initData.LiveOverviewEnabled) {
                ShowLiveOverview();
            }
            else {
                HideLiveOverview();
            }
        }

        public void JumpBack(TimeSpan valueToJumpBack) {
            var model = InternalModel;
            if (model != null) {
                model.JumpBack(valueToJumpBack).ContinueWith(t => Logger.TraceError(t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public void JumpForward(TimeSpan valueToJumpForward) {
            var model = InternalModel;
            if (model != null) {
                model.JumpForward(valueToJumpForward).ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public void QueryTimelineData(DateTime startUtc, DateTime endUtc, TimeSpan precision) {
            // Always query motion events and recording sequences using precision equal to 1 second.
            precision = TimeSpan.FromSeconds(1);

            // Starting a new range cancels the previous batch. Its continuations then report
            // cancellation, and those are ignored.
            var oldToken = m_cancellationTokenTimelineQueries;
            m_cancellationTokenTimelineQueries = null;
            if (oldToken != null) {
                oldToken.Cancel();
                oldToken.Dispose();
            }

            var camera = InternalModel;
            if (camera != null) {
                var token = new CancellationTokenSource();
                m_cancellationTokenTimelineQueries = token;
                // A fresh state with null lists is set before the three queries start. Data from
                // the three queries is written into this object and published once all three have
                // arrived.
                TimelineDataRequestState = new TimelineDataQueryResult(TimelineDataQueryState.InProgress, startUtc, endUtc);
                // The three queries run in parallel. Each continuation hops to the UI thread, so
                // their writes to the shared state are serialized.
                camera.QueryCameraPlaybackSequencesAsync(startUtc, endUtc, precision, token.Token).ContinueWith(t => ContinuationQueryCameraPlaybackSequences(t, startUtc, endUtc));
                camera.QueryMotionEventsAsync(startUtc, endUtc, precision, token.Token).ContinueWith(t => ContinuationQueryMotionEvents(t, startUtc, endUtc));
                camera.QueryBookmarksAsync(startUtc, endUtc, token.Token).ContinueWith(t => ContinuationQueryBookmarks(t, startUtc, endUtc));
            }
        }

        public void Seek(DateTime timeToJumpTo) {
            var model = InternalModel;
            if (model != null) {
                // Unlike the timeline release, this seek passes true as its second flag.
                model.Seek(timeToJumpTo, true).ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                VideoSeekRequestSentEvent?.Invoke(this, timeToJumpTo);
            }
        }

        /// <summary>
        /// Raised when a seek request is sent for the tile, with the UTC time sought.
        /// </summary>
        public event EventHandler<DateTime> VideoSeekRequestSentEvent;

        /// <summary>
        /// The tile's view model is attached and streaming or about to.
        /// </summary>
        public bool IsActive => ViewModel != null && ViewModel.IsActive;

        /// <summary>
        /// Opens the add bookmark dialog for the playback camera; the view model goes by reference
        /// through the object relay.
        /// </summary>
        protected override void OnDisplayAddBookmarkDialogCommand() {
            string relayKey = Guid.NewGuid().ToString();
            DependencyResolver.Container.Resolve<IObjectRelay>().Register(relayKey, ViewModel);
            var addBookmarkParams = new List<IntentParameter> { new IntentParameter(IntentParameterType.RelayedObjectKey, relayKey) };
            NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().AddBookmarkType, addBookmarkParams);
        }

        public void ShowLiveOverview() {
            if (LiveOverviewViewModel == null) {
                // The overview opens a live selection of the same camera at the current time and
                // connection.
                var liveCameraModel =
                    new LiveOverviewModelWrapper(NavigationProvider, new CameraSelectionProperties(Entity, true, new DateTimeInformation(DateTime.Now), true),
                        RequestBus);
                LiveOverviewViewModel = liveCameraModel;
                RaiseExplicitPropertyChanged(nameof(LiveOverviewViewModel));
                RaiseExplicitPropertyChanged(nameof(LiveOverviewEnabled));
            }
        }

        public new void Stop() {
            // This field is never assigned in this class; the overview wrapper lives in
            // LiveOverviewViewModel.
            if (m_liveOverviewViewModelWrapper != null) {
                m_liveOverviewViewModelWrapper.Stop();
            }
            base.Stop();
        }

        protected override void AttachViewModel(CameraTileViewModel viewModel) {
            base.AttachViewModel(viewModel);

            if (viewModel is PlaybackCameraTileViewModel)
            {
                // Keep playback resume status
                var playbackModel = viewModel as PlaybackCameraTileViewModel;
                // The pause state is copied from the model, because a reattached model may already
                // be paused and would send no frames to refresh the text.
                IsPaused = playbackModel.IsPaused;
                if (playbackModel.IsPaused)
                {
                    UpdateTimestampTextFromVideoFrame(viewModel.Frame);
                }
            }
            InternalModel.BufferingProgressEvent += OnBufferingProgressEvent;
            InternalModel.VideoSequenceSkippedEvent += OnVideoSequenceSkippedEvent;
            // The timeline is shown only when the server gives time zone info, matching the newer
            // seek dialog.
            TimelineVisible = viewModel.ServerSideTimeZoneInfoAvailable;

            if (DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().DefaultLiveTileOverview.IsDefaultOverviewEnabled) {
                ShowLiveOverview();
            }
        }

        protected override void ResumeStreaming(Size resolution = null) {
            try {
                if (ViewModel != null) {
                    if (ViewModel.Frame != null) {
                        // The last frame time is stored so streaming resumes from where it
                        // stopped.
                        CameraSelectionProperty.LastTimeInformation = new DateTimeInformation(ViewModel.Frame.Timestamp);
                    }
                    IsPaused = false;
                    base.ResumeStreaming(resolution);
                }
            }
            catch (Exception ex) {
                Logger.TraceWarning("Error in PlaybackCameraTileViewModelWrapper.ResumeStreaming: {0}", ex);
            }
        }

        protected override CameraTileViewModel RetrieveCameraTileViewModel(Guid cameraId) {
            return ObjectRelayHelper.RetrievePlaybackCameraTileViewModel(DependencyResolver.Container.Resolve<IObjectRelay>(), cameraId);
        }

        /// <summary>
        /// Groups contiguous RecordingSequences together
        /// </summary>
        private IEnumerable<VideoSequenceTimeRange> AggregateCameraPlaybackSequences(IEnumerable<VideoSequenceTimeRange> source) {
            // With 0 or 1 items, the source is returned as is without sorting.
            if (source.Count() <= 1)
                return source;

            var result = new List<VideoSequenceTimeRange>();

            VideoSequenceTimeRange current = null;
            // Sorting by start time lets a single pass merge each range into the current run. The
            // pass is never called in this class.
            foreach (var item in source.OrderBy(t => t.StartTimeUtc)) {
                if (current == null) {
                    current = item;
                }
                else {
                    if (current.Overlaps(item)) {
                        current = current.Merge(item);
                    }
                    else {
                        result.Add(current);
                        current = item;
                    }
                }
            }
            // The last open run is added after the loop. Otherwise the final group would be lost.
            result.Add(current);
            return result;
        }

        /// <summary>
        /// Groups overlapping MotionEvents together.
        /// MotionEvents with same start and end time would overlap and group together
        /// </summary>
        private IEnumerable<MotionEvent> AggregateMotionEvents(IEnumerable<MotionEvent> source) {
            if (source.Count() <= 1)
                return source;
            var result = new List<MotionEvent>();

            MotionEvent current = null;
            foreach (var item in source.OrderBy(t => t.TimestampUtc)) {
                if (current == null) {
                    current = item;
                }
                else {
                    if (current.Overlaps(item)) {
                        current = current.Merge(item);
                    }
                    else {
                        result.Add(current);
                        current = item;
                    }
                }
            }
            result.Add(current);
            return result;
        }

        private void ContinuationGetTzAbbrTimestampTextDisplay(Task<string> t, DateTime cursorPositionLocal) {
            if (t.IsCanceled) {
                return;
            }
            if (t.IsFaulted) {
                Logger.TraceError(t.Exception);
                return;
            }
            var tzAbbr = t.Result;
            // "n/a" is treated as no abbreviation, so only the time is shown.
            if (string.Equals(tzAbbr, "n/a", StringComparison.OrdinalIgnoreCase)) {
                tzAbbr = string.Empty;
            }

            // The abbreviation task continues off the UI thread, and TimestampText raises a
            // binding change, so it is set on the UI thread.
            RunOnUiThread(() =>
            {
                if (string.IsNullOrEmpty(tzAbbr)) {
                    TimestampText = string.Format("{0}", DateTimeFormat.ToGeneralDateLongTime(cursorPositionLocal));
                }
                else {
                    TimestampText = string.Format("{0} ({1})", DateTimeFormat.ToGeneralDateLongTime(cursorPositionLocal), tzAbbr);
                }
            });
        }

        private void ContinuationQueryBookmarks(Task<RestApiCommandResult<GetBookmarksCommandResult>> task, DateTime startUtc, DateTime endUtc)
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

                RunOnUiThread(() => OnQueryBookmarksCompleted(result, startUtc, endUtc));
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

        private void ContinuationQueryMotionEvents(Task<RestApiCommandResult<MotionEventsResult>> task, DateTime startUtc, DateTime endUtc)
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

                RunOnUiThread(() => OnQueryMotionEventsCompleted(result, startUtc, endUtc));
            }
        }

        private void ContinuationTimeConversionTimestampTextDisplay(Task<DateTime> t, DateTime cursorPositionUtc, TimeZoneHelper tzHelper) {
            if (t.IsCanceled) {
                return;
            }
            if (t.IsFaulted) {
                Logger.TraceError(t.Exception);
                return;
            }
            var cursorPositionLocal = t.Result;
            // The two async steps run in sequence: first the local time, then the abbreviation for
            // the same UTC instant.
            tzHelper.GetTimezoneAbbreviationFromUtcAsync(cursorPositionUtc).ContinueWith(task => ContinuationGetTzAbbrTimestampTextDisplay(task, cursorPositionLocal));
        }

        private void UpdateTimelineDataIfReady()
        {
            // Data is published only while a query is pending. After an Error or
            // ServiceNotProvidedByServer, late results from the other queries cannot turn the
            // state back into DataAvailable.
            if ((m_timelineDataQueryState.State == TimelineDataQueryState.None) ||
                (m_timelineDataQueryState.State == TimelineDataQueryState.InProgress) ||
                (m_timelineDataQueryState.State == TimelineDataQueryState.InProgressLengthy))
            {
                if ((m_timelineDataQueryState.MotionBlocks != null) && (m_timelineDataQueryState.RecordingSequences != null) && (m_timelineDataQueryState.Bookmarks != null))
                {
                    m_timelineDataQueryState.State = TimelineDataQueryState.DataAvailable;
                    TimelineDataRequestState = m_timelineDataQueryState;
                }
            }
        }

        private void UpdateTimestampText(TimeZoneHelper tzHelper, DateTime timestampUtc) {
            tzHelper.ConvertToEntityLocalAsync(timestampUtc)
                .ContinueWith(t => ContinuationTimeConversionTimestampTextDisplay(t, timestampUtc, tzHelper));
        }

        private void UpdateTimestampTextFromVideoFrame(VideoFrameData videoFrameData = null) {
            // A default DateTime serves as "no time known". In that case the current text is kept.
            DateTime localTime = new DateTime();
            var tz = string.Empty;

            if (videoFrameData != null) {
                localTime = videoFrameData.Timestamp.AddMinutes(videoFrameData.UtcOffset);
                tz = videoFrameData.TimeZoneAbbreviation;
            }
            else if (LastFrameReceived != null) {
                localTime = LastFrameReceived.Timestamp.AddMinutes(LastFrameReceived.UtcOffset);
                tz = LastFrameReceived.TimeZoneAbbreviation;
            }
            else if (LastSeekTime != null && LastSeekTime.DateTime != new DateTime()) {
                // With no frame, there is no camera offset or zone, so the device local time of
                // the seek is shown without an abbreviation.
                localTime = LastSeekTime.DateTime.ToLocalTime();
            }

            if (localTime != new DateTime()) {
                var dateTime = "";
                if (string.IsNullOrEmpty(tz)) {
                    dateTime = string.Format("{0}", DateTimeFormat.ToGeneralDateLongTime(localTime));
                }
                else {
                    dateTime = string.Format("{0} ({1})", DateTimeFormat.ToGeneralDateLongTime(localTime), tz);
                }

                TimestampText = dateTime;
            }
        }

        void ITileViewModelWrapper.ClearBindingSet() {
            base.ClearBindingSet();
        }
    }
}
