using System;
using System.Xml;
using System.Xml.Serialization;

using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using System.Collections.Generic;

using CameraTileStateType = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Activity hand-off state for the full-screen view, passed as XML both at launch and in the
    /// result.
    /// </summary>
    [XmlRoot("FullScreenState", IsNullable = false)]
    public class FullScreenState
    {
        /// <summary>
        /// The entity is not written directly. Serialize stores it in SerializedEntity, and
        /// Deserialize rebuilds it from there.
        /// </summary>
        [XmlIgnore]
        public IEntity Entity { get; set; }

        [XmlElement("Entity", IsNullable = false)]
        public string SerializedEntity { get; set; }

        [XmlElement("StartStream")]
        public bool StartStream { get; set; }

        [XmlElement("TileState")]
        public State TileState { get; set; }

        [XmlElement("UtcTimestamp")]
        public DateTime UtcTimestamp { get; set; }

        [XmlElement("IsPaused")]
        public bool IsPaused { get; set; }

        [XmlElement("ConnectionId")]
        public Guid ConnectionId { get; set; }

        public static FullScreenState Deserialize(string from)
        {
            var state = from.ParseXml<FullScreenState>(SerializerType.Xml);
            state.Entity = EntityModelSerializationHelper.XmlDeserialize(state.SerializedEntity);
            return state;
        }

        public string Serialize()
        {
            // SerializedEntity must be refreshed before writing, or a stale or null entity string
            // goes out.
            SerializedEntity = EntityModelSerializationHelper.XmlSerialize(Entity);
            return this.ToXml(SerializerType.Xml).ToString();
        }

        /// <summary>
        /// Empty means no tile: Start builds nothing, and the caller treats the view as cleared.
        /// </summary>
        public enum State
        {
            Empty,
            None = Empty,
            Live,
            Playback,
        }
    }

    /// <summary>
    /// Full-screen host for one camera tile, switching between live and playback and opening PTZ
    /// mode. Its handlers listen on an activity-local bus.
    /// </summary>
    public class FullScreenViewModelWrapper : ViewModelWrapperBase<FullScreenViewModelWrapper>
    {
        #region Constructors and destructors

        public FullScreenViewModelWrapper(INavigationProvider navProvider, String serializedInitData)
            : base(navProvider)
        {
            // Setup a message-bus that is local to this activity only (used for the tile-view-model)
            RequestsBus = DependencyResolver.Container.Resolve<IMessageBus>();

            // Event subscriptions
            m_handlerNormalScreenTile = new MessageBusHandler<LogicalViewNormalScreenEvent>(OnNormalScreenTile);
            m_tokenNormalScreenTile = RequestsBus.Subscribe(m_handlerNormalScreenTile);

            m_handlerUnselectedEntity = new MessageBusHandler<EntityUnselectedEvent>(OnUnselectedEntity);
            m_tokenUnselectedEntity = RequestsBus.Subscribe(m_handlerUnselectedEntity);

            m_handlerSwitchToLive = new MessageBusHandler<SwitchToLiveEvent>(OnSwitchToLive);
            m_tokenSwitchToLive = RequestsBus.Subscribe(m_handlerSwitchToLive);

            m_handlerSwitchToPlayback = new MessageBusHandler<SwitchToPlaybackEvent>(OnSwitchToPlayback);
            m_tokenSwitchToPlayback = RequestsBus.Subscribe(m_handlerSwitchToPlayback);

            m_handlerStartPtzMode = new MessageBusHandler<StartPtzModeEvent>(OnStartPtzMode);
            m_tokenStartPtzMode = RequestsBus.Subscribe(m_handlerStartPtzMode);

            // Initialization data from serialized string
            m_initializationData = FullScreenState.Deserialize(serializedInitData);
        }



        /// <summary>
        /// The m_disposed guard makes repeat calls do nothing. Stop runs first so the tile is
        /// released even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;

            // Calling Stop() here because unsure if Dispose() is still called after Stop() (was not, now in doubt)
            Stop();

            if (disposing)
            {
                // Unregister events
                m_tokenNormalScreenTile.Dispose();
                m_tokenUnselectedEntity.Dispose();
                m_tokenSwitchToLive.Dispose();
                m_tokenSwitchToPlayback.Dispose();
                m_tokenStartPtzMode.Dispose();
            }

            // Notify base class of dispose
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        public IMessageBus RequestsBus { get; private set; }

        /// <summary>
        /// Two wrappers count as equal when they hold the same inner tile. Assigning a new wrapper
        /// around the current tile is ignored, even if StartStreamImmediately differs.
        /// </summary>
        public FullScreenTileViewModel TileViewModel
        {
            get { return m_tileViewModel; }
            set
            {
                var nullToValue = m_tileViewModel == null && value != null;
                var valueToNull = m_tileViewModel != null && value == null;
                var bothNonNull = m_tileViewModel != null && value != null &&
                                        m_tileViewModel.TileViewModel != value.TileViewModel;


                if (!nullToValue && !valueToNull && !bothNonNull)
                {
                    return;
                }

                var buffer = m_tileViewModel;
                m_tileViewModel = value;

                RaisePropertyChanged("TileViewModel");

                // Cleanup
                if (buffer != null)
                {
                    buffer.TileViewModel.Dispose();
                }
            }
        }


        public class FullScreenTileViewModel
        {
            public ITileViewModelWrapper TileViewModel { get; set; }

            public Boolean StartStreamImmediately { get; set; }
        }


        #endregion

        #region Methods

        /// <summary>
        /// The tile is keyed by its entity Guid string, so the caller must look it up with the same
        /// key.
        /// </summary>
        private void OnNormalScreenTile(LogicalViewNormalScreenEvent e)
        {
            // Register the tile into the object relay for transfer back to the first activity
            DependencyResolver.Container.Resolve<IObjectRelay>()
                .Register(e.TileViewModel.Entity.Guid.ToString(), e.TileViewModel, 15);

            var state = BuildCurrentState();
            // StartStream is forced true so the normal-screen tile keeps streaming after the
            // hand-back.
            state.StartStream = true;
            NavigationProvider.SetActivityResult(state.Serialize());

            // Send the result to the caller
            NavigationProvider.NavigateBack();
        }


        private void OnSwitchToLive(SwitchToLiveEvent e)
        {
            var cameraSelectionProperties = new CameraSelectionProperties(
                TileViewModel.TileViewModel.Entity, true, DateTime.MinValue, TileViewModel.TileViewModel.CameraSelectionProperty.ConnectionId);
            var newTileViewModel = TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus);
            newTileViewModel.FullScreen = true;
            // The new wrapper always carries a different tile object, so the setter swaps it in
            // and disposes the old one.
            TileViewModel = new FullScreenTileViewModel { TileViewModel = newTileViewModel, StartStreamImmediately = true };
        }


        private void OnSwitchToPlayback(SwitchToPlaybackEvent e)
        {
            var cameraSelectionProperties = new CameraSelectionProperties(
                TileViewModel.TileViewModel.Entity, false, e.UtcPlaybackTimestamp, TileViewModel.TileViewModel.CameraSelectionProperty.ConnectionId);
            var newTileViewModel = TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus);
            newTileViewModel.FullScreen = true;
            TileViewModel = new FullScreenTileViewModel { TileViewModel = newTileViewModel, StartStreamImmediately = true };
        }


        private void OnUnselectedEntity(EntityUnselectedEvent ev)
        {
            var tileViewModel = TileViewModel;

            // Send the result to the caller
            if (tileViewModel != null)
            {
                var entity = tileViewModel.TileViewModel.Entity;

                if (entity != null)
                {
                    Logger.TraceDebug("Fullscreen OnUnselectedEntity. camera= {0}", entity.Guid);
                    var state = new FullScreenState()
                    {
                        Entity = entity,
                        TileState = FullScreenState.State.Empty,
                        UtcTimestamp = DateTime.UtcNow
                    };
                    NavigationProvider.SetActivityResult(state.Serialize());
                }
            }
            
            // Finish this activity
            Stop();
            NavigationProvider.NavigateBack();
        }


        /// <summary>
        /// The tile is registered in the object relay before the PTZ activity starts, so that
        /// activity can fetch it by entity Guid.
        /// </summary>
        private void OnStartPtzMode(StartPtzModeEvent e)
        {
            // Register the tile into the object relay for transfer back to the first activity
            DependencyResolver.Container.Resolve<IObjectRelay>()
                .Register(e.TileViewModel.Entity.Guid.ToString(), e.TileViewModel, 15);

            var state = new PtzModeState
            {
                CameraSelectionProperties = e.CameraSelectionProperties
            };

            var intentParameters = new List<IntentParameter>
            {
                new IntentParameter(IntentParameterType.PtzModeEntity, state.Serialize())
            };

            // Start the PTZ mode
            var commonViewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
            NavigationProvider.NavigateToActivity(commonViewsProvider.PtzModePageType, intentParameters, false);
        }


        /// <summary>
        /// Back returns the tile as it is to the caller, as the normal-screen button does.
        /// </summary>
        public void OnBackPressed()
        {
            NavigationProvider.SetActivityResult(BuildCurrentState().Serialize());
            NavigationProvider.NavigateBack();
        }

        public override string GetStateData()
        {
            var state = BuildCurrentState();
            return state.Serialize();
        }


        /// <summary>
        /// An Empty state leaves TileViewModel null. Live tiles always start streaming; playback
        /// tiles start only if StartStream is set.
        /// </summary>
        public void Start()
        {
            var state = m_initializationData;

            if (state.TileState != FullScreenState.State.Empty)
            {
                var isLive = state.TileState == FullScreenState.State.Live;
                var cameraSelectionProperties = new CameraSelectionProperties(
                    state.Entity, isLive, state.UtcTimestamp, state.ConnectionId);
                var newTileViewModel = TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus);
                newTileViewModel.FullScreen = true;
                // The paused flag is restored only on playback tiles, and before the tile is
                // assigned.
                if (newTileViewModel is PlaybackCameraTileViewModelWrapper)
                {
                    (newTileViewModel as PlaybackCameraTileViewModelWrapper).IsPaused = state.IsPaused;
                    newTileViewModel = newTileViewModel as PlaybackCameraTileViewModelWrapper;
                }
                TileViewModel = new FullScreenTileViewModel { TileViewModel = newTileViewModel, StartStreamImmediately = isLive || state.StartStream };
            }
        }


        /// <summary>
        /// For playback, StartStream is cleared in the launch state, so a Start after going to the
        /// background shows the tile without resuming the stream.
        /// </summary>
        public void Stop()
        {
            // Reset the start stream flag (upon background)
            var state = m_initializationData;
            if (state.TileState == FullScreenState.State.Playback)
            {
                state.StartStream = false;
            }

            // Cleanup the tile view model
            var buffer = m_tileViewModel;
            if (buffer != null)
            {
                buffer.TileViewModel.Dispose();
                // The field is cleared directly instead of through the setter, so no property
                // change is raised here.
                m_tileViewModel = null;
            }
        }


        /// <summary>
        /// With no tile this gives Empty, the current time and a stopped stream. A playback tile
        /// with no frame received yet also falls back to the current time.
        /// </summary>
        private FullScreenState BuildCurrentState()
        {
            IEntity entity = null;
            var connectionId = Guid.Empty;
            var tileViewModel = TileViewModel;
            var pageState = FullScreenState.State.Empty;
            var timestamp = DateTime.UtcNow;
            var streamIsStarted = false;
            Boolean isPaused = false;

            if (tileViewModel != null)
            {
                entity = tileViewModel.TileViewModel.Entity;
                connectionId = tileViewModel.TileViewModel.CameraSelectionProperty.ConnectionId;
                if (tileViewModel.TileViewModel is ILiveCameraTileViewModelWrapper)
                {
                    pageState = FullScreenState.State.Live;
                    streamIsStarted = true;
                }
                else if (tileViewModel.TileViewModel is IPlaybackCameraTileViewModelWrapper)
                {
                    var playbackTileViewModel = tileViewModel.TileViewModel as IPlaybackCameraTileViewModelWrapper;
                    pageState = FullScreenState.State.Playback;
                    timestamp = playbackTileViewModel.LastFrameReceived != null ? playbackTileViewModel.LastFrameReceived.Timestamp : DateTime.UtcNow;
                    // Playback counts as started in any state except Stopped, paused included.
                    streamIsStarted = tileViewModel.TileViewModel.StateType != CameraTileStateType.Stopped;
                    isPaused = playbackTileViewModel.IsPaused;
                }
            }

            return new FullScreenState()
            {
                Entity = entity,
                TileState = pageState,
                UtcTimestamp = timestamp,
                StartStream = streamIsStarted,
                IsPaused = isPaused,
                ConnectionId = connectionId
            };
        }

        #endregion

        MessageBusHandler<LogicalViewNormalScreenEvent> m_handlerNormalScreenTile;
        MessageBusHandler<SwitchToLiveEvent> m_handlerSwitchToLive;
        MessageBusHandler<SwitchToPlaybackEvent> m_handlerSwitchToPlayback;
        MessageBusHandler<EntityUnselectedEvent> m_handlerUnselectedEntity;
        MessageBusHandler<StartPtzModeEvent> m_handlerStartPtzMode;
        FullScreenState m_initializationData;
        FullScreenTileViewModel m_tileViewModel;
        SubscriptionToken m_tokenNormalScreenTile;
        SubscriptionToken m_tokenSwitchToLive;
        SubscriptionToken m_tokenSwitchToPlayback;
        SubscriptionToken m_tokenUnselectedEntity;
        SubscriptionToken m_tokenStartPtzMode;
    }
}
