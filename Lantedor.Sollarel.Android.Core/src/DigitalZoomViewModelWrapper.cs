using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;


namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Hosts a camera tile in digital zoom and hands zoom, stream and camera state back to the
    /// calling activity. Tile switches and state snapshots go through m_initializationData.
    /// </summary>
    public class DigitalZoomViewModelWrapper : ViewModelWrapperBase<DigitalZoomViewModelWrapper>
    {
        #region Fields

        private MessageBusHandler<DigitalZoomOffEvent> m_handlerDigitalZoomOff;
        private MessageBusHandler<SwitchToLiveEvent> m_handlerSwitchToLive;
        private MessageBusHandler<SwitchToPlaybackEvent> m_handlerSwitchToPlayback;
        private MessageBusHandler<EntityUnselectedEvent> m_handlerUnselectedEntity;
        private DigitalZoomState m_initializationData;
        private bool m_startStreamImmediately;
        private ITileViewModelWrapper m_tileViewModel;
        private SubscriptionToken m_tokenDigitalZoomOff;
        private SubscriptionToken m_tokenSwitchToLive;
        private SubscriptionToken m_tokenSwitchToPlayback;
        private SubscriptionToken m_tokenUnselectedEntity;

        #endregion


        #region Constructors and destructors

        /// <summary>
        /// Subscriptions are made on RequestsBus before the state is deserialized. A handler can
        /// only run once Start has put a tile in place.
        /// </summary>
        public DigitalZoomViewModelWrapper(INavigationProvider navigationProvider, String serializedInitData)
            : base(navigationProvider)
        {
            // Resolve dependencies right-away
            this.ResolveAllDependencies();

            // Setup a message bus that is local (see Common/DigitalZoomViewModel.cs)
            RequestsBus = DependencyResolver.Container.Resolve<IMessageBus>();

            // Event subscriptions
            m_handlerDigitalZoomOff = new MessageBusHandler<DigitalZoomOffEvent>(OnDigitalZoomOff);
            m_tokenDigitalZoomOff = RequestsBus.Subscribe(m_handlerDigitalZoomOff);

            m_handlerUnselectedEntity = new MessageBusHandler<EntityUnselectedEvent>(OnUnselectedEntity);
            m_tokenUnselectedEntity = RequestsBus.Subscribe(m_handlerUnselectedEntity);

            m_handlerSwitchToLive = new MessageBusHandler<SwitchToLiveEvent>(OnSwitchToLive);
            m_tokenSwitchToLive = RequestsBus.Subscribe(m_handlerSwitchToLive);

            m_handlerSwitchToPlayback = new MessageBusHandler<SwitchToPlaybackEvent>(OnSwitchToPlayback);
            m_tokenSwitchToPlayback = RequestsBus.Subscribe(m_handlerSwitchToPlayback);

            // Load initialization data, one way or another
            m_initializationData = DigitalZoomState.Deserialize(serializedInitData);
        }


        /// <summary>
        /// Base disposal runs before the bus tokens are released, so the handlers stay subscribed
        /// until the very end.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Unregister events
                m_tokenDigitalZoomOff.Dispose();
                m_tokenUnselectedEntity.Dispose();
                m_tokenSwitchToLive.Dispose();
                m_tokenSwitchToPlayback.Dispose();
            }
        }


        #endregion


        #region Properties

        public Boolean LiveOverviewEnabled
        {
            get { return m_initializationData.LiveOverviewEnabled; }
        }

        public IMessageBus RequestsBus { get; private set; }

        /// <summary>
        /// The tile shown (m_startStreamImmediately says whether it starts streaming at once).
        /// </summary>
        public ITileViewModelWrapper TileViewModel
        {
            get { return m_tileViewModel; }
            set
            {
                var nullToValue = m_tileViewModel == null && value != null;
                var valueToNull = m_tileViewModel != null && value == null;
                var bothNonNull = m_tileViewModel != null && value != null &&
                                        (object)m_tileViewModel != value;

                // Setting null when there is already no tile does nothing: no property change and
                // no disposal.
                if (!nullToValue && !valueToNull && !bothNonNull)
                {
                    return;
                }

                var buffer = m_tileViewModel;


                // m_startStreamImmediately is kept when the tile is set to null, and is read again
                // on the next non-null assignment.
                m_tileViewModel = value;
                

                // The change is raised before the old tile is disposed, so listeners move to the
                // new tile while the old one is still alive.
                RaisePropertyChanged("TileViewModel");

                // Cleanup
                if (buffer != null)
                {
                    buffer.Dispose();
                }
            }
        }

        #endregion


        #region Methods

        public void OnBackPressed()
        {
            m_tileViewModel.LeaveDigitalZoomCommand.Execute();
        }


        /// <summary>
        /// Both registrations must happen before NavigateBack so the calling activity can collect
        /// the tiles from the object relay.
        /// </summary>
        private void OnDigitalZoomOff(DigitalZoomOffEvent e)
        {
            // Register live overview tile if we have one
            var objectRelay = DependencyResolver.Container.Resolve<IObjectRelay>();
            var playbackTile = m_tileViewModel as IPlaybackCameraTileViewModelWrapper;
            if (playbackTile != null)
            {
                // Only a playback tile carries a live overview. Its view model is detached from
                // its wrapper so it outlives the disposal of this tile.
                var cameraLiveOverviewViewModel =
                    (playbackTile.LiveOverviewViewModel as CameraTileViewModelWrapper)
                        ?.DetachViewModel() as LiveOverviewViewModel;
                if (cameraLiveOverviewViewModel != null)
                {
                    objectRelay.RegisterCameraTileViewModel(cameraLiveOverviewViewModel, 15);
                }
            }

            // Register the tile into the object relay for transfer back to the first activity
            objectRelay.RegisterCameraTileViewModel(e.TileViewModel, 15);

            // Send the result to the caller
            var stateData = BuildCurrentState();
            NavigationProvider.SetActivityResult(stateData.Serialize());

            // Navigate backs
            NavigationProvider.NavigateBack();
        }


        private void OnSwitchToLive(SwitchToLiveEvent e)
        {
            // The snapshot is taken from the outgoing tile, so the zoom matrix, magnification and
            // translation carry over to the new live tile.
            var state = BuildCurrentState();

            // Live selections use DateTime.MinValue as the timestamp.
            var cameraSelectionProperties = new CameraSelectionProperties(TileViewModel.Entity, true, DateTime.MinValue, TileViewModel.CameraSelectionProperty.ConnectionId);
            state.CameraSelectionProperties = cameraSelectionProperties;
            state.StreamType = DigitalZoomState.TileState.Live;

            var newTileViewModel = TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus);
            newTileViewModel.InitializeDigitalZoom(state);
            newTileViewModel.FullScreen = false;
            // Replacing the tile disposes the previous one through the setter.
            m_startStreamImmediately = true;
            TileViewModel = newTileViewModel;
        }


        private void OnSwitchToPlayback(SwitchToPlaybackEvent e)
        {
            // The current zoom parameters are captured before the playback tile replaces the
            // current one.
            var state = BuildCurrentState();

            var cameraSelectionProperties = new CameraSelectionProperties(TileViewModel.Entity, false, e.UtcPlaybackTimestamp, TileViewModel.CameraSelectionProperty.ConnectionId);
            state.CameraSelectionProperties = cameraSelectionProperties;
            state.StreamType = DigitalZoomState.TileState.Playback;

            var newTileViewModel = TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus);
            newTileViewModel.InitializeDigitalZoom(state);
            newTileViewModel.FullScreen = false;
            m_startStreamImmediately = true;
            TileViewModel = newTileViewModel;
        }


        private void OnUnselectedEntity(EntityUnselectedEvent ev)
        {
            // Send the result to the caller
            var state = BuildCurrentState();
            // TileState.None tells the caller that no tile is left in this view.
            state.StreamType = DigitalZoomState.TileState.None;
            NavigationProvider.SetActivityResult(state.Serialize());

            // Finish this activity
            Stop();
            NavigationProvider.NavigateBack();
        }


        /// <summary>
        /// Storing the snapshot in m_initializationData means a later Start rebuilds the tile from
        /// the latest state, not from the launch data.
        /// </summary>
        public override string GetStateData()
        {
            var state = BuildCurrentState();
            m_initializationData = state;
            return state.Serialize();
        }


        public void Start()
        {
            var state = m_initializationData;
            var cameraSelectionProperties = state.CameraSelectionProperties;

            // PTZ mode needs its own factory path. Other states build a live or playback tile from
            // the selection properties.
            var newTileViewModel = state.PtzMode
                ? TileViewModelFactory.BuildForPtzMode(NavigationProvider, cameraSelectionProperties, RequestsBus)
                : TileViewModelFactory.Build(NavigationProvider, cameraSelectionProperties, RequestsBus);
            newTileViewModel.InitializeDigitalZoom(state);
            newTileViewModel.FullScreen = false;
            m_startStreamImmediately = state.StartStreamImmediately;
            TileViewModel = newTileViewModel;
        }


        public void Stop()
        {
            var buffer = m_tileViewModel;
            if (buffer != null)
            {
                buffer.Dispose();
                TileViewModel = null;
            }
        }


        /// <summary>
        /// With no tile the result is a default state, and LiveOverviewEnabled is false. Any tile
        /// that is not live counts as Playback, and only playback tiles get StartStreamImmediately
        /// false.
        /// </summary>
        private DigitalZoomState BuildCurrentState()
        {
            var state = new DigitalZoomState();
            var tileViewModel = m_tileViewModel;
            if (tileViewModel != null)
            {
                // Stream type
                state.StreamType = (tileViewModel is ILiveCameraTileViewModelWrapper)
                    ? DigitalZoomState.TileState.Live
                    : DigitalZoomState.TileState.Playback;
                state.StartStreamImmediately = !(tileViewModel is IPlaybackCameraTileViewModelWrapper);
                state.PtzMode = tileViewModel is ILivePtzCameraTileViewModelWrapper;

                //Camera selection properties
                state.CameraSelectionProperties = tileViewModel.CameraSelectionProperty;

                // Digital zoom params 
                var digitalZoomParams = tileViewModel.DigitalZoomParams;
                state.DigitalZoomMatrix = digitalZoomParams.DigitalZoomMatrix;
                state.Magnification = digitalZoomParams.Magnification;
                state.TranslationXPixels = digitalZoomParams.TranslationXPixels;
                state.TranslationYPixels = digitalZoomParams.TranslationYPixels;
            }
            var playbackTile = m_tileViewModel as IPlaybackCameraTileViewModelWrapper;
            state.LiveOverviewEnabled = playbackTile != null ? playbackTile.LiveOverviewEnabled : false;
            return state;
        }

        #endregion
    }
}
