/*
 * Wraps a live camera tile and exposes its view commands. Most commands publish an event on
 * RequestBus: clear tile, PTZ mode, snapshot, and the switch to playback. The bookmark and
 * playback-seek commands open other activities instead. Objects those activities need are
 * registered in IObjectRelay under a fresh GUID string, and that key travels in the intent
 * parameters. The playback-seek command picks one of two flows depending on whether the server
 * supplies time zone information. Both flows register OnPlaybackSeekResult as the callback, which
 * stops live video and publishes SwitchToPlaybackEvent with the chosen UTC time.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.ViewModels;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Live camera tile wrapper
    /// </summary>
    public class LiveCameraTileViewModelWrapper : CameraTileViewModelWrapper, ILiveCameraTileViewModelWrapper
    {
        #region Properties

        public IViewCommand ClearTileCommand { get; private set; }

        public IViewCommand DisplayPlaybackSeekDialogCommand { get; private set; }

        public bool IsLive
        {
            // A live wrapper reports true unconditionally; the playback side is reached by
            // publishing SwitchToPlaybackEvent rather than by changing this value.
            get { return true; }
        }

        public IViewCommand SaveSnapshotCommand { get; private set; }

        public IViewCommand StartPtzModeCommand { get; private set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public LiveCameraTileViewModelWrapper(INavigationProvider navigationProvider, CameraSelectionProperties cameraSelectionProperty, IMessageBus requestBus)
            : base(navigationProvider, cameraSelectionProperty, requestBus)
        {
            // Each command is bound once here to a private handler, so the command instances stay
            // the same for the wrapper's whole lifetime.
            ClearTileCommand = new ViewCommand(OnClearTileCommand);
            StartPtzModeCommand = new ViewCommand(OnStartPtzModeCommand);
            SaveSnapshotCommand = new ViewCommand(OnSaveSnapshotCommand);
            DisplayPlaybackSeekDialogCommand = new ViewCommand(OnDisplayPlaybackSeekDialogCommand);
        }

        #endregion

        #region CameraTileViewModelWrapper members

        /// <summary>
        /// Recording is requested and the add-bookmark activity is opened right away, without
        /// waiting for the recording response. That response is only checked later, in
        /// StartRecordingResponse, which logs a failure.
        /// </summary>
        protected override void OnDisplayAddBookmarkDialogCommand()
        {
            // The continuation runs when the task ends and reads t.Result, so it only reaches
            // StartRecordingResponse when the recording task completed with a result.
            ViewModel.StartRecording(true).ContinueWith(t => StartRecordingResponse(t.Result));

            // A new GUID per call gives each navigation its own relay entry. The bookmark activity
            // finds the view model through the RelayedObjectKey parameter built just below.
            string relayKey = Guid.NewGuid().ToString();
            DependencyResolver.Container.Resolve<IObjectRelay>().Register(relayKey, ViewModel);

            var addBookmarkParams = new List<IntentParameter>
                                    {
                                        new IntentParameter(IntentParameterType.RelayedObjectKey, relayKey)
                                    };
            
            NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().AddBookmarkType, addBookmarkParams);
        }

        #endregion

        #region Command implementations

        private void OnClearAllTilesCommand()
        {
            RequestBus.Publish(new EntitiesUnselectedEvent(this));
        }

        private void OnClearTileCommand()
        {
            RequestBus.Publish(new EntityUnselectedEvent(this, Entity));
        }

        private void OnStartPtzModeCommand()
        {
            // The view model returned by DetachViewModel is handed over inside the PTZ event
            // instead of staying with this wrapper.
            CameraTileViewModel viewModel = DetachViewModel();
            RequestBus.Publish(new StartPtzModeEvent(this, viewModel));
        }

        private void OnSaveSnapshotCommand()
        {
            // The as-cast passes null as the camera when Entity is not a Camera.
            RequestBus.Publish(new SaveSnapshotEvent(this, Entity as Camera, LastFrameReceived));
        }

        private void OnDisplayPlaybackSeekDialogCommand()
        {
            // Without a view model neither flow can read the time zone data, so the command does
            // nothing.
            if (ViewModel == null)
                return;

            //
            // Start of Play sequence (PlaybackSeekDialog => PlaybackWindow)
            // 
            if (ViewModel.ServerSideTimeZoneInfoAvailable)
                OnDisplayPlaybackSeekDialogCommand_NewerServer();
            else
                OnDisplayPlaybackSeekDialogCommand_OlderServer();
        }

        /// <summary>
        /// Called to display playback seek UI (Archive Server supports TimeZoneInfo) 
        /// </summary>
        private void OnDisplayPlaybackSeekDialogCommand_NewerServer()
        {
            // The flow for servers with time zone support cannot proceed without the camera's time
            // zone id; an empty id ends the command with no navigation and no relay registration.
            string serverSideTimezoneId = ViewModel.CameraTimeZoneId;

            if (string.IsNullOrEmpty(serverSideTimezoneId))
                return; // Error, cannot proceed without CameraTimezone

            //
            // 1. Prepare UI callbacks
            //
            string relayKeyForBackNavigation = Guid.NewGuid().ToString();
            // The relayed Action<DateTime> is what the seek activity invokes when the user picks a
            // time, leading to OnPlaybackSeekResult.
            DependencyResolver.Container.Resolve<IObjectRelay>().Register(relayKeyForBackNavigation, new Action<DateTime>(OnPlaybackSeekResult));

            //
            // 2. Prepare params to pass to the playback seek window, including the last frame time
            //
            var paramsToPassToPlaybackSeekWindow = new List<IntentParameter>();

            paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.SerializedEntity, EntityModelSerializationHelper.XmlSerialize(Entity)));
            paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.RelayedObjectKey, relayKeyForBackNavigation));
            paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.FrameTimeServerSideTimezoneId, serverSideTimezoneId));

            // If no frame has arrived yet, the current UTC time stands in as the seek starting
            // point; otherwise the frame timestamp is used.
            var utcFromFrame = DateTime.UtcNow;
            var lastFrame = LastFrameReceived;
            if (lastFrame != null)
            {
                utcFromFrame = lastFrame.Timestamp;
                if (!string.IsNullOrEmpty(lastFrame.TimeZoneAbbreviation))
                    paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.FrameTimeTimezoneAbbreviation, lastFrame.TimeZoneAbbreviation));
            }
            // The "s" format with the invariant culture gives the sortable yyyy-MM-ddTHH:mm:ss
            // pattern. Fractional seconds are dropped, and the form does not depend on the device
            // locale.
            paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.FrameTimeUtc, utcFromFrame.ToString("s", System.Globalization.CultureInfo.InvariantCulture)));

            // Convert Utc frame Time to local camera timezone
            ViewModel.TimeZoneHelper.ConvertToEntityLocalAsync(utcFromFrame).ContinueWith(t =>
                {
                    // Navigation happens only after the conversion finishes successfully. A fault
                    // is logged and a cancellation is dropped, so neither opens the seek activity.
                    // Because the continuation may run off the UI thread, the activity start is
                    // marshalled through RunOnUiThread.
                    if (t.IsFaulted)
                    {
                        Logger.TraceError(t.Exception);
                    }
                    else if (!t.IsCanceled)
                    {
                        //
                        // 3. Start PlaybackSeek window when TimeConversion is done
                        // 
                        // Start playback seek screen/activity
                        RunOnUiThread(() => NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().PlaybackSeekType, paramsToPassToPlaybackSeekWindow));
                    }
                });
        }

        /// <summary>
        /// Called to display playback seek UI (Archive Server does NOT support TimeZoneInfo) 
        /// </summary>
        private void OnDisplayPlaybackSeekDialogCommand_OlderServer()
        {
            //
            // 1. Prepare UI callback
            //
            string relayKeyForBackNavigation = Guid.NewGuid().ToString();
            // The flow for servers without time zone support opens its activity immediately and
            // synchronously. The frame time goes as a serialized FrameTime rather than a UTC
            // string plus a zone id.
            DependencyResolver.Container.Resolve<IObjectRelay>().Register(relayKeyForBackNavigation, new Action<DateTime>(OnPlaybackSeekResult));


            //
            // 2. Prepare params to pass to HH Playback 
            //
            var paramsToPassToPlaybackSeekWindow = new List<IntentParameter>();

            paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.SerializedEntity, EntityModelSerializationHelper.XmlSerialize(Entity)));
            paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.RelayedObjectKey, relayKeyForBackNavigation));

            var lastFrame = LastFrameReceived;
            if (lastFrame != null)
            {
                // The frame time parameter is added only when a frame was received, so the
                // activity must cope with it being absent.
                FrameTime utcFromFrame = FrameTime.From(lastFrame);
                paramsToPassToPlaybackSeekWindow.Add(new IntentParameter(IntentParameterType.FrameTimeInformation, utcFromFrame.XmlSerialize()));
            }


            //
            // 3. Start PlaybackSeek window (HH Playback)
            // 
            //   Call into legacy Playback helper => For older servers without general time zones support 
            NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().OldPlaybackSeekType, paramsToPassToPlaybackSeekWindow);
        }

        /// <summary>
        /// Called when the hoster wants to stop live and jump to archive
        /// </summary>
        private void OnPlaybackSeekResult(DateTime utcSeekTime)
        {
            //
            // Called from PlaybackSeekWindow when user dismiss it's modal view
            //
            Stop(); // Stop Live

            // Notify attached views that SwitchToPlaybackEvent is occuring
            RequestBus.Publish(new SwitchToPlaybackEvent(this, Entity as Camera, utcSeekTime));
        }

        /// <summary>
        /// The live tile view model is looked up in the relay by camera id, using the live-specific
        /// helper.
        /// </summary>
        protected override CameraTileViewModel RetrieveCameraTileViewModel(System.Guid cameraId)
        {
            return ObjectRelayHelper.RetrieveLiveCameraTileViewModel(DependencyResolver.Container.Resolve<IObjectRelay>(), cameraId);
        }

        /// <summary>
        /// Only failures are acted on, by logging the camera guid and the error; a successful start
        /// is ignored.
        /// </summary>
        private void StartRecordingResponse(RestApiCommandResult<EmptyCommandResult> response)
        {
            if (!response.Succeeded)
            {
                Logger.TraceError("LiveCameraTileViewModelWrapper - Error on StartRecordingCommand for camera: {0}, exception: {1}", Entity.Guid, response.Error);
            }
        }

        /// <summary>
        /// The explicit interface member routes ITileViewModelWrapper callers to the base class's
        /// ClearBindingSet.
        /// </summary>
        void ITileViewModelWrapper.ClearBindingSet()
        {
            base.ClearBindingSet();
        }
        #endregion
    }
}
