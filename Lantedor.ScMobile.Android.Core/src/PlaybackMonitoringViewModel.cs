namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using Lantedor.Mobile.Core;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.ScMobile.Core.Common;
    using Lantedor.ScMobile.Core.Entities;
    using Lantedor.ScMobile.Core;
    using Lantedor.ScMobile.Core.ViewModels;

    /// <summary>
    /// View model of the playback monitoring screen, wrapping a single playback camera tile.
    /// </summary>
    public class PlaybackMonitoringViewModel : ViewModelWrapperBase<IPlaybackMonitoringViewModel>, IPlaybackMonitoringViewModel, IMonitoringFragmentViewModel
    {
        #region Fields

        private const string TAG = "PlaybackMonitoringViewModel";

        private readonly MessageBusHandler<EntityDroppedEvent> m_handlerEntityDropped;
        private readonly MessageBusHandler<EntitySelectedEvent> m_handlerEntitySelected;
        private readonly MessageBusHandler<EntityUnselectedEvent> m_handlerEntityUnselected;

        /// <summary>
        /// The timer first fires 10 s after OnStart creates it, then every 10 s. Each tick asks the
        /// current tile to update its resolution.
        /// </summary>
        private readonly TimeSpan m_updateResolutionInterval = TimeSpan.FromSeconds(10);
        private readonly SubscriptionToken m_tokenEntityDropped;
        private readonly SubscriptionToken m_tokenEntitySelected;
        private readonly SubscriptionToken m_tokenEntityUnselected;
        /// <summary>
        /// This is true after restoring from saved state, or when OnStop found the tile paused. It
        /// is false after an Initialize from an event or after a new camera is selected.
        /// </summary>
        private bool m_initiallyPaused;
        private Guid m_latestConnectionId;
        private IEntity m_latestEntity;
        private DateTime m_latestTimestamp;
        private IEntity m_originalEntity;
        /// <summary>
        /// This is a one-shot overview request from the switch event. OnStart uses it only when no
        /// existing tile supplied a value, then clears it.
        /// </summary>
        private bool? m_requestedLiveTileOverview;
        private System.Threading.Timer m_resolutionTimer;
        private IPlaybackCameraTileViewModelWrapper m_tileViewModel;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the requests bus -- used for communication with Monitoring Activity from Fragment
        /// </summary>
        public IMessageBus RequestsBus { get; private set; }

        /// <summary>
        /// This is false when the screen was restored from saved state or stopped while paused. In
        /// those cases the stream waits for the user.
        /// </summary>
        public bool StartStreamWithScreenStart => !m_initiallyPaused;

        /// <inheritdoc/>
        public IMonitoringState State
        {
            // This is null when there is no tile, and GetStateData turns that into an empty
            // string. If no frame was received yet, UtcTimestamp keeps the constructor's "now".
            get
            {
                if (m_tileViewModel == null)
                    return null;

                var state = new PlaybackMonitoringState
                {
                    OriginalEntity = m_originalEntity,
                    LatestEntity = m_tileViewModel.Entity,
                    IsPaused = m_tileViewModel.IsPaused,
                    ConnectionId = Guid.Empty
                };

                var videoData = m_tileViewModel.LastFrameReceived;
                if (videoData != null)
                {
                    state.UtcTimestamp = videoData.Timestamp;
                }

                return state;
            }
        }

        /// <summary>
        /// Gets the selection for monitoring
        /// </summary>
        private IEntitySelector Selector { get; set; }

        public IPlaybackCameraTileViewModelWrapper TileViewModel
        {
            get
            {
                return m_tileViewModel;
            }

            set
            {
                if (m_tileViewModel != value)
                {
                    m_tileViewModel = value;
                    RaisePropertyChanged(nameof(TileViewModel));
                }
            }

        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackMonitoringViewModel"/> class.
        /// </summary>
        /// <param name="navigationProvider">Navigation provider the created instance will use</param>
        /// <param name="selector">An entity selector using a decided mode (Single, MapOrganizer)</param>
        public PlaybackMonitoringViewModel(INavigationProvider navigationProvider, IEntitySelector selector)
            : base(navigationProvider)
        {
            if (navigationProvider == null)
                throw new ArgumentNullException(nameof(navigationProvider));

            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            Selector = selector;

            // All three handlers listen on the selector's events bus. Dispose removes them with
            // the tokens kept here.
            RequestsBus = Selector.EventsBus;

            m_handlerEntitySelected = new MessageBusHandler<EntitySelectedEvent>(OnCameraSelected);
            m_tokenEntitySelected = RequestsBus.Subscribe(m_handlerEntitySelected);

            m_handlerEntityUnselected = new MessageBusHandler<EntityUnselectedEvent>(OnEntityUnselected);
            m_tokenEntityUnselected = RequestsBus.Subscribe(m_handlerEntityUnselected);

            m_handlerEntityDropped = new MessageBusHandler<EntityDroppedEvent>(OnEntityDropped);
            m_tokenEntityDropped = RequestsBus.Subscribe(m_handlerEntityDropped);
        }

        #region Methods

        protected override void Dispose(bool disposing)
        {
            // The tile is stopped before it is disposed. A second call skips the tile and bus
            // work, but base.Dispose still runs.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_tileViewModel != null)
                    {
                        m_tileViewModel.Stop();
                        m_tileViewModel.Dispose();
                    }

                    RequestsBus.Unsubscribe<EntityDroppedEvent>(m_tokenEntityDropped);
                    RequestsBus.Unsubscribe<EntitySelectedEvent>(m_tokenEntitySelected);
                    RequestsBus.Unsubscribe<EntityUnselectedEvent>(m_tokenEntityUnselected);
                }
            }

            base.Dispose(disposing);
            m_disposed = true;
        }

        /// <inheritdoc/>
        public void OnReturnFromDigitalZoom(DigitalZoomState digitalZoomResult)
        {
            // None drops the selection. Live switches back to live with the zoomed camera as both
            // the original and the current camera. Playback only reapplies the live overview
            // setting to the existing tile.
            switch (digitalZoomResult.StreamType)
            {
                case DigitalZoomState.TileState.None:
                    RequestsBus.Publish(new EntityUnselectedEvent(this, digitalZoomResult.CameraSelectionProperties.Entity));
                    break;
                case DigitalZoomState.TileState.Live:

                    // Both camera arguments become null when the zoomed entity is not a Camera.
                    RequestsBus.Publish(new SwitchToLiveEvent(
                        this,
                        digitalZoomResult.CameraSelectionProperties.Entity as Camera,
                        digitalZoomResult.CameraSelectionProperties.Entity as Camera,
                        Guid.Empty));
                    break;
                case DigitalZoomState.TileState.Playback: 

                    var tileViewModel = this.TileViewModel;
                    if (tileViewModel == null)
                    {
                        return;
                    }

                    if (digitalZoomResult.LiveOverviewEnabled)
                    {
                        tileViewModel.ShowLiveOverview();
                    }
                    else
                    {
                        tileViewModel.HideLiveOverview();
                    }

                    break;
                default:
                    break;
            }
        }

        /// <inheritdoc/>
        public void OnReturnFromFullScreen(FullScreenState fullScreenResult)
        {
            // Playback resumes only when the full screen asked to start the stream and it was not
            // paused there. Otherwise the tile is left as it is.
            if (fullScreenResult.TileState == FullScreenState.State.Empty)
            {
                RequestsBus.Publish(new EntityUnselectedEvent(this, fullScreenResult.Entity));
            }
            else if (fullScreenResult.TileState == FullScreenState.State.Live)
            {
                RequestsBus.Publish(new SwitchToLiveEvent(this, fullScreenResult.Entity as Camera, fullScreenResult.Entity as Camera, Guid.Empty));
            }
            else if (fullScreenResult.StartStream == true && fullScreenResult.IsPaused == false)
            {
                TileViewModel?.Resume();
            }
        }

        /// <inheritdoc/>
        public void OnStart()
        {
            // This reuses or rebuilds the playback tile from the latest entity, timestamp and
            // connection. It always pushes the selection to the selector, and an empty dictionary
            // clears it when there is no latest entity.
            var selectionProperties = new Dictionary<Guid, IEntitySelectionProperties>();
            if (m_latestEntity != null)
            {
                var existingViewModel = TileViewModel;
                bool? shouldShowLiveOverview = null;

                // OnStop disposes the timer and sets it to null, so each start creates exactly one
                // timer.
                if (m_resolutionTimer == null)
                {
                    m_resolutionTimer = new System.Threading.Timer(OnUpdateResolution, null, m_updateResolutionInterval, m_updateResolutionInterval);
                }

                if (existingViewModel != null)
                {
                    shouldShowLiveOverview = existingViewModel.LiveOverviewEnabled;
                    // A paused playback tile of the same camera is kept as it is. Any other tile
                    // is replaced.
                    if (!existingViewModel.IsLive
                        && existingViewModel.StateType == CameraTileStateType.Paused
                        && existingViewModel.Entity.Guid.Equals(m_latestEntity.Guid))
                    {
                        
                    }
                    else
                    {
                        // We need to clear the current instance
                        if (shouldShowLiveOverview.Value == true)
                        {
                            // The live overview view model is detached and handed to the object
                            // relay before the playback tile is stopped and disposed.
                            var liveOverView = existingViewModel.LiveOverviewViewModel as CameraTileViewModelWrapper;
                            var liveOverviewViewModel = liveOverView?.DetachViewModel();
                            if (liveOverviewViewModel != null)
                            {
                                ObjectRelayHelper.RegisterCameraTileViewModel(DependencyResolver.Container.Resolve<IObjectRelay>(),
                                    liveOverviewViewModel,
                                    15);
                            }

                        }

                        existingViewModel.Stop();
                        existingViewModel.Dispose();
                        existingViewModel = null;
                    }
                }

                // The overview setting of the tile being replaced takes precedence. The value
                // requested at Initialize is used once, only when there was no tile.
                if (!shouldShowLiveOverview.HasValue && m_requestedLiveTileOverview.HasValue)
                {
                    shouldShowLiveOverview = m_requestedLiveTileOverview.Value;
                    m_requestedLiveTileOverview = null;
                }


                if (existingViewModel == null)
                {
                    var cameraSelectionProperties = new CameraSelectionProperties(m_latestEntity, false, new DateTimeInformation(m_latestTimestamp));

                    // With isLive false and CameraSelectionProperties, the factory builds a
                    // PlaybackCameraTileViewModelWrapper, so the cast matches.
                    existingViewModel = TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus) as IPlaybackCameraTileViewModelWrapper;
                    existingViewModel.OriginalEntity = m_originalEntity;

                    if (shouldShowLiveOverview.HasValue)
                    {
                        if (shouldShowLiveOverview.Value)
                        {
                            existingViewModel.ShowLiveOverview();
                        }
                        else
                        {
                            existingViewModel.HideLiveOverview();
                        }
                    }

                    TileViewModel = existingViewModel;          
                }

                // This dictionary is new and holds a single key, so Add cannot meet a duplicate.
                selectionProperties.Add(
                    m_latestEntity.Guid,
                    new CameraSelectionProperties(m_latestEntity, false, new DateTimeInformation(m_latestTimestamp)) { });
            }
            else
            {
                TileViewModel = null;
            }

            Selector.UpdateSelectedItems(selectionProperties);
        }

        /// <inheritdoc/>
        public void OnStop()
        {
            // Paused state, camera and last frame time are captured so the next OnStart rebuilds
            // at the same spot. Without a frame, the timestamp falls back to the current UTC time.
            var tileViewModel = TileViewModel;
            if (tileViewModel != null)
            {
                var state = tileViewModel.StateType;
                m_initiallyPaused = state == CameraTileStateType.Paused;

                m_latestEntity = tileViewModel.Entity;
                var lastFrameReceived = tileViewModel.LastFrameReceived;
                m_latestTimestamp = lastFrameReceived == null ? DateTime.UtcNow : lastFrameReceived.Timestamp;
                tileViewModel.Stop();
                tileViewModel.Dispose();
            }
            else
            {
                m_initiallyPaused = false;
            }

            StopResolutionTimer();
            
        }

        private void OnCameraSelected(EntitySelectedEvent selectedEvent)
        {
            m_initiallyPaused = false; // always start a camera if the user chooses a different one
            ReplacePlaybackCamera(new CameraSelectionProperties(selectedEvent.Entity, false, new DateTimeInformation(m_latestTimestamp)));
        }

        private void OnEntityDropped(EntityDroppedEvent droppedEvent)
        {
        }

        private void OnEntityUnselected(EntityUnselectedEvent unselectedEvent)
        {
            var tileViewModel = TileViewModel;
            // The switch to live is sent on the tile's own bus. It carries the camera shown at
            // Initialize and the camera currently played.
            if (TileViewModel == null)
                return;

            var camera = tileViewModel.Entity as Camera;
            var originalCamera = m_originalEntity as Camera;

            tileViewModel.RequestBus.Publish(new SwitchToLiveEvent(this, originalCamera, camera, Guid.Empty, false));
        }

        /// <summary>
        /// This runs on a thread-pool thread of the timer, not the UI thread.
        /// </summary>
        private void OnUpdateResolution(object state)
        {
            this.TileViewModel?.UpdateResolution();
        }

        /// <summary>
        /// This checks only whether the XML root matches PlaybackMonitoringState, without
        /// deserializing. A null string throws from StringReader.
        /// </summary>
        public static bool CanInitialize(string serializedStateData)
        {
            using (TextReader reader = new StringReader(serializedStateData))
            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                var serializer = new XmlSerializer(typeof(PlaybackMonitoringState));
                return serializer.CanDeserialize(xmlReader);
            }
        }

        /// <summary>
        /// Deserializes some state data
        /// </summary>
        /// <param name="serializedStateData">State data to deserialize</param>
        /// <returns>Deserialized state</returns>
        public static PlaybackMonitoringState DeserializeState(string serializedStateData)
        {
            using (TextReader reader = new StringReader(serializedStateData))
            {
                return new XmlSerializer(typeof(PlaybackMonitoringState)).Deserialize(reader) as PlaybackMonitoringState;
            }
        }

        /// <summary>
        /// An empty string means there is nothing to save. Initialize(string) rejects empty input.
        /// </summary>
        public override string GetStateData()
        {
            var state = State;
            if (state == null)
            {
                return string.Empty;
            }

            var sb = new System.Text.StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                new XmlSerializer(typeof(PlaybackMonitoringState)).Serialize(writer, state);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Initialize with an event
        /// </summary>
        public void Initialize(PlaybackMonitoringState state, IPlayerModeSwitchEvent e)
        {
            // Only a SwitchToPlaybackEvent is accepted. The values come from the event, not from
            // the state argument.
            var switchToPlaybackEvent = e as SwitchToPlaybackEvent;
            if (switchToPlaybackEvent == null)
            {
                throw new ArgumentException("Supplied IPlayerModeSwitchEvent is invalid");
            }
            
            m_initiallyPaused = false;
            // Original and latest start as the same camera. The original survives later camera
            // switches so going back to live can refer to it.
            m_originalEntity = m_latestEntity = switchToPlaybackEvent.PlaybackCamera;
            m_latestTimestamp = switchToPlaybackEvent.UtcPlaybackTimestamp;
            m_latestConnectionId = Guid.Empty;
            m_requestedLiveTileOverview = switchToPlaybackEvent.LiveTileOverview;
        }

        /// <summary>
        /// Initializes the object
        /// </summary>
        /// <param name="serializedStateData">Serialized state data used to initialize the object</param>
        public void Initialize(string serializedStateData)
        {
            if (string.IsNullOrEmpty(serializedStateData))
            {
                throw new ArgumentException("PlaybackMonitoringViewModel cannot be initialized empty");
            }

            var state = DeserializeState(serializedStateData);
            // A screen restored from saved state always starts paused.
            m_initiallyPaused = true;
            m_originalEntity = state.OriginalEntity;
            m_latestEntity = state.LatestEntity;
            m_latestTimestamp = state.UtcTimestamp;
            m_latestConnectionId = state.ConnectionId;
        }

        /// <summary>
        /// This returns true when back was handled by switching to live. It returns false when
        /// there is no tile or bus, so the caller handles back.
        /// </summary>
        /// <summary>
        /// The playback page shows a playback tile, not live tiles.
        /// </summary>
        public bool IsLiveTileShowing()
        {
            return false;
        }

        public bool OnBack()
        {
            var messageBus = this.RequestsBus;
            var tileViewModel = this.TileViewModel;
            if (messageBus != null && tileViewModel != null)
            {
                var camera = tileViewModel.Entity as Camera;
                var originalCamera = m_originalEntity as Camera;
                RequestsBus.Publish(new SwitchToLiveEvent(this, originalCamera, camera, Guid.Empty));
                return true;
            }

            return false;
        }

        public void StopResolutionTimer()
        {
            // Change(-1, -1) stops further ticks before disposal. A callback already running can
            // still complete.
            m_resolutionTimer?.Change(-1, -1);
            m_resolutionTimer?.Dispose();
            m_resolutionTimer = null;
        }

        /// <summary>
        /// Choosing the camera already shown does nothing. A new camera starts at the current
        /// tile's last frame time, or at the stored timestamp when no frame was received.
        /// </summary>
        private void ReplacePlaybackCamera(IEntitySelectionProperties entitySelectionProperties)
        {
            var currentTileViewModel = TileViewModel;
            var viewModelTimestamp = m_latestTimestamp;
            if (currentTileViewModel != null)
            {
                if (entitySelectionProperties.Entity.Guid.Equals(currentTileViewModel.Entity.Guid))
                    return;

                var currentTimestamp = currentTileViewModel.LastFrameReceived;
                if (currentTimestamp != null)
                {
                    viewModelTimestamp = currentTimestamp.Timestamp;
                }
            }

            var cameraSelectionProperties = new CameraSelectionProperties(entitySelectionProperties.Entity, false, new DateTimeInformation(viewModelTimestamp));

            var newTileViewModel = TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus) as IPlaybackCameraTileViewModelWrapper;
            newTileViewModel.OriginalEntity = m_originalEntity;

            TileViewModel = newTileViewModel;
            m_latestTimestamp = viewModelTimestamp;
            m_latestEntity = newTileViewModel.Entity;
            m_latestConnectionId = Guid.Empty;
        }

        #endregion


        #region Nested type: PlaybackMonitoringState

        /// <summary>
        /// These XML names form the saved-state format, so renaming them stops older saved data
        /// from restoring.
        /// </summary>
        [XmlRoot("playbackmonitoring")]
        public class PlaybackMonitoringState : IMonitoringState
        {
            [XmlElement("connectionId")]
            public Guid ConnectionId
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the boolean determining whether the object is paused
            /// </summary>
            [XmlElement("paused")]
            public bool IsPaused
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the latest camera shown
            /// </summary>
            [XmlIgnore]
            public IEntity LatestEntity
            {
                // The entity is kept as a serialized string because XmlSerializer cannot handle
                // the IEntity interface. Each read deserializes again.
                get
                {
                    if (string.IsNullOrEmpty(this.LatestSerialized))
                    {
                        return null;
                    }

                    return EntityModelSerializationHelper.XmlDeserialize(this.LatestSerialized);
                }

                set
                {
                    LatestSerialized = value != null ? EntityModelSerializationHelper.XmlSerialize(value) : null;
                }
            }

            [XmlElement("latest")]
            public string LatestSerialized
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the camera provided at initialization
            /// </summary>
            [XmlIgnore]
            public IEntity OriginalEntity
            {
                get
                {
                    if (string.IsNullOrEmpty(this.OriginalSerialized))
                    {
                        return null;
                    }

                    return EntityModelSerializationHelper.XmlDeserialize(this.OriginalSerialized);
                }
                set
                {
                    OriginalSerialized = value != null ? EntityModelSerializationHelper.XmlSerialize(value) : null;
                }
            }

            [XmlElement("original")]
            public string OriginalSerialized
            {
                get;
                set;
            }

            [XmlElement("timestamp")]
            public DateTime UtcTimestamp
            {
                get;
                set;
            }

            public PlaybackMonitoringState()
                : base()
            {
                // This default stays when no frame was received, or when the XML has no timestamp
                // element.
                UtcTimestamp = DateTime.UtcNow;
            }
        }

        #endregion
    }
}
