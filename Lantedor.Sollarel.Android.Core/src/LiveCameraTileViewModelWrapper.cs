/*
 * Wraps a live camera tile and exposes its user commands: clearing the tile, entering PTZ mode,
 * saving a snapshot and opening the playback seek screen. Commands act by publishing events on the
 * request bus or by navigating to an activity. Seeking registers a callback in the object relay
 * under a new GUID key and passes that key, the serialized entity and the connection id as intent
 * parameters. When the callback is invoked with a UTC time, the tile stops and a switch to
 * playback is published. Which seek screen opens depends on whether the view model reports
 * server-side time zone info.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core.ViewModels;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Sollarel.Android.Core
{
    public class LiveCameraTileViewModelWrapper : CameraTileViewModelWrapper, ILiveCameraTileViewModelWrapper
    {
        public IViewCommand ClearTileCommand { get; private set; }
        public IViewCommand DisplayPlaybackSeekDialogCommand { get; private set; }
        public bool IsLive { get { return true; } }
        public IViewCommand SaveSnapshotCommand { get; private set; }
        public IViewCommand StartPtzModeCommand { get; private set; }
        
        public LiveCameraTileViewModelWrapper(INavigationProvider navigationProvider, CameraSelectionProperties cameraSelectionProperty, IMessageBus requestBus)
                                                : base(navigationProvider, cameraSelectionProperty, requestBus)
        {
            this.ClearTileCommand = new ViewCommand(this.OnClearTileCommand);
            this.StartPtzModeCommand = new ViewCommand(this.OnStartPtzModeCommand);
            this.SaveSnapshotCommand = new ViewCommand(this.OnSaveSnapshotCommand);
            this.DisplayPlaybackSeekDialogCommand = new ViewCommand(OnDisplayPlaybackSeekDialogCommand);
        }

        /// <summary>
        /// Publishes an unselect event for the tile's entity; the wrapper itself clears nothing
        /// here.
        /// </summary>
        private void OnClearTileCommand()
        {
            this.RequestBus.Publish(new EntityUnselectedEvent(this, this.Entity));
        }
        
        /// <summary>
        /// Only logs when no view model is attached. Otherwise ServerSideTimeZoneInfoAvailable
        /// picks the flow: the newer one sends the UTC frame time with the camera's time zone id,
        /// and the older one sends a time already shifted by the frame's UTC offset.
        /// </summary>
        void OnDisplayPlaybackSeekDialogCommand()
        {
            if (ViewModel == null)
            {
                Logger.TraceError("OnDisplayPlaybackSeekDialogCommand Live CameraTileViewModel is null ");
                return;
            }

            if (ViewModel.ServerSideTimeZoneInfoAvailable)
            {
                OnDisplayPlaybackSeekDialogCommand_MobileServer1_3();
            }
            else
            {
                OnDisplayPlaybackSeekDialogCommand_OlderMobileServer();
            }
        }

        void OnDisplayPlaybackSeekDialogCommand_MobileServer1_3()
        {
            // Without a camera time zone id this flow returns before registering a callback or
            // navigating, so the command does nothing.
            string cameraServerSideTimeZoneId = ViewModel.CameraTimeZoneId;
            if (string.IsNullOrEmpty(cameraServerSideTimeZoneId))
            {
                return;
            }

            var relay = DependencyResolver.Container.Resolve<IObjectRelay>();
            var seekCallbackKey = Guid.NewGuid().ToString();
            // The key is a fresh GUID on each invocation, so repeated commands register separate
            // callbacks. It reaches the seek activity as the RelayedObjectKey parameter.
            relay.Register<Action<DateTime>>(seekCallbackKey, OnPlaybackSeekResult, 15);
            
            var listParams = new List<IntentParameter>
            {
                 new IntentParameter(IntentParameterType.SerializedEntity, EntityModelSerializationHelper.XmlSerialize(Entity)),
                 new IntentParameter(IntentParameterType.RelayedObjectKey, seekCallbackKey),
                 new IntentParameter(IntentParameterType.MobileServerConnectionId, CameraSelectionProperty.ConnectionId.ToString()),
                 new IntentParameter(IntentParameterType.FrameTimeServerSideTimezoneId, cameraServerSideTimeZoneId)
            };

            // Frame time defaults to the current UTC time. The last frame's timestamp replaces it
            // only when it is neither DateTime.MinValue nor DateTime.MaxValue.
            var frameTimeUtc = DateTime.UtcNow;
            var currentFrame = LastFrameReceived;
            if(currentFrame != null)
            {
                if (currentFrame.Timestamp != DateTime.MinValue && currentFrame.Timestamp != DateTime.MaxValue)
                {
                    frameTimeUtc = currentFrame.Timestamp;
                }
                if (!string.IsNullOrEmpty(currentFrame.TimeZoneAbbreviation))
                {
                    listParams.Add(new IntentParameter(IntentParameterType.FrameTimeTimezoneAbbreviation, currentFrame.TimeZoneAbbreviation));
                }
            }
            // Written with the invariant sortable "s" pattern, so the text does not depend on the
            // device culture.
            listParams.Add(new IntentParameter(IntentParameterType.FrameTimeUtc, frameTimeUtc.ToString("s", CultureInfo.InvariantCulture)));

            var timeZoneHelper = ViewModel.TimeZoneHelper;
            // The converted local time is not used; the task only gates navigation. A faulted
            // conversion is logged and a canceled one is dropped, and neither opens the seek
            // screen. Navigation runs through RunOnUiThread because the continuation is not bound
            // to the UI thread.
            timeZoneHelper.ConvertToEntityLocalAsync(frameTimeUtc).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.TraceError(t.Exception);
                    return;
                }

                if (!t.IsCanceled)
                {
                    RunOnUiThread(() =>
                    {
                        var seekType = DependencyResolver.Container.Resolve<ICommonViewsProvider>().PlaybackSeekType;
                        NavigationProvider.NavigateToActivity(seekType, listParams);
                    });
                }
            });
        }
        
        /// <summary>
        /// Navigates at once, with no time zone id and no fallback time. Without a usable last
        /// frame, no frame time parameter is sent at all.
        /// </summary>
        void OnDisplayPlaybackSeekDialogCommand_OlderMobileServer()
        {
            var relay = DependencyResolver.Container.Resolve<IObjectRelay>();
            var seekCallbackKey = Guid.NewGuid().ToString();
            relay.Register<Action<DateTime>>(seekCallbackKey, OnPlaybackSeekResult, 15);

            var listParams = new List<IntentParameter>
            {
                 new IntentParameter(IntentParameterType.SerializedEntity, EntityModelSerializationHelper.XmlSerialize(Entity)),
                 new IntentParameter(IntentParameterType.RelayedObjectKey, seekCallbackKey),
                 new IntentParameter(IntentParameterType.MobileServerConnectionId, CameraSelectionProperty.ConnectionId.ToString())
            };

            var currentFrame = LastFrameReceived;
            if (currentFrame != null 
                && currentFrame.Timestamp != DateTime.MinValue 
                && currentFrame.Timestamp != DateTime.MaxValue)
            {
                DateTime utcFrameTimestamp = currentFrame.Timestamp;
                // UtcOffset is applied as minutes: a frame at 12:00 UTC with offset -300 gives
                // 07:00, which is sent as FrameTimeLocalToCamera.
                DateTime localTimestamp = utcFrameTimestamp.AddMinutes(currentFrame.UtcOffset); 
                listParams.Add(new IntentParameter(IntentParameterType.FrameTimeLocalToCamera, localTimestamp.ToString("s", CultureInfo.InvariantCulture)));
                if (!string.IsNullOrEmpty(currentFrame.TimeZoneAbbreviation))
                {
                    listParams.Add(new IntentParameter(IntentParameterType.FrameTimeTimezoneAbbreviation, currentFrame.TimeZoneAbbreviation));
                }
            }

            var oldSeekType = DependencyResolver.Container.Resolve<ICommonViewsProvider>().OldPlaybackSeekType;
            NavigationProvider.NavigateToActivity(oldSeekType, listParams);
        }
        
        /// <summary>
        /// Invoked through the relay with the chosen UTC time. The live stream is stopped before
        /// the playback switch is published. The entity is cast with as, so a non-camera entity
        /// puts a null camera in the event.
        /// </summary>
        void OnPlaybackSeekResult(DateTime utcSeekTime)
        {
            this.Stop();
            this.RequestBus.Publish(new SwitchToPlaybackEvent(
                this, this.Entity as Camera, this.CameraSelectionProperty.ConnectionId, utcSeekTime));
        }

        /// <summary>
        /// Detaches the view model from this wrapper before publishing, so the PTZ handler receives
        /// it together with the selection properties.
        /// </summary>
        void OnStartPtzModeCommand()
        {
            CameraTileViewModel detachedViewModel = this.DetachViewModel();

            this.RequestBus.Publish(new StartPtzModeEvent(this, detachedViewModel, this.CameraSelectionProperty));
        }

        /// <summary>
        /// Live tiles fetch their view model from the object relay by camera id through the
        /// live-specific helper.
        /// </summary>
        protected override CameraTileViewModel RetrieveCameraTileViewModel(Guid cameraId)
        {
            IObjectRelay objectRelay = DependencyResolver.Container.Resolve<IObjectRelay>();
            return ObjectRelayHelper.RetrieveLiveCameraTileViewModel(objectRelay, cameraId);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base class's ClearBindingSet.
        /// </summary>
        void ITileViewModelWrapper.ClearBindingSet()
        {
            base.ClearBindingSet();
        }
    }



}
