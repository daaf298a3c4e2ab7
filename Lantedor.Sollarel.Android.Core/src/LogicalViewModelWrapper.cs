using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;

using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.ViewModels;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// This class creates/binds the different required view models (i.e. EntityBrowserViewModel, MonitoringViewModel) for the logical view when in phone mode.
    /// </summary>
    public class LogicalViewModelWrapper : ViewModelWrapperBase<LogicalViewModelWrapper>
    {
        /// <summary>
        /// Gets the associated entity browser view model
        /// </summary>
        public IEntityBrowserViewModel EntityBrowserViewModel { get; private set; }

        /// <summary>
        /// Gets the associated monitoring view model
        /// </summary>
        public IMonitoringViewModel MonitoringViewModel { get; private set; }

        /// <summary>
        /// Gets the message bus used by the view models requests.
        /// </summary>
        public IMessageBus RequestsBus { get; private set; }

        /// <summary>
        /// Handler for starting the tile view in fullscreen mode.
        /// </summary>
        private MessageBusHandler<LogicalViewFullScreenEvent> m_handlerFullScreenTile;

        /// <summary>
        /// Handler for starting the PTZ view in normal mode.
        /// </summary>
        private MessageBusHandler<StartPtzModeEvent> m_handlerStartPtzMode;

        /// <summary>
        /// Handler for starting the digital zoom view on a camera
        /// </summary>
        private MessageBusHandler<DigitalZoomOnEvent> m_handlerDigitalZoomOn;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalViewModelWrapper"/> class.
        /// </summary>
        /// <param name="navigationProvider"></param>
        public LogicalViewModelWrapper(INavigationProvider navigationProvider)
            : base(navigationProvider)
        {
            // Requests from the monitoring and browser view models arrive on this bus; each
            // handler below opens a separate activity for one camera view.
            RequestsBus = DependencyResolver.Container.Resolve<IMessageBus>();

            // The handlers are kept in fields so the same instances stay referenced for the
            // lifetime of the wrapper.
            m_handlerFullScreenTile = new MessageBusHandler<LogicalViewFullScreenEvent>(OnFullScreenTile);
            RequestsBus.Subscribe(m_handlerFullScreenTile);

            m_handlerStartPtzMode = new MessageBusHandler<StartPtzModeEvent>(OnStartPtzMode);
            RequestsBus.Subscribe(m_handlerStartPtzMode);

            m_handlerDigitalZoomOn = new MessageBusHandler<DigitalZoomOnEvent>(OnStartDigitalZoom);
            RequestsBus.Subscribe(m_handlerDigitalZoomOn);
        }

        /// <summary>
        /// Restores the camera grid from the state string returned by the full-screen or
        /// digital-zoom activity. A cancelled result, missing data or an empty state string leaves
        /// the grid untouched. PTZ is started without a result, so it never comes back through
        /// here.
        /// </summary>
        public void OnActivityResult(Result resultCode, Intent data, ContextualActivityRequestCode requestCode)
        {
            if (resultCode == Result.Ok && data != null)
            {
                string surfaceManagerState = data.GetStringActivityResult();

                if (!string.IsNullOrEmpty(surfaceManagerState))
                {
                    // Any other request code is ignored even when state is present.
                    if (requestCode == ContextualActivityRequestCode.FullScreen)
                    {
                        MonitoringViewModel.OnReturnFromFullScreen(FullScreenState.Deserialize(surfaceManagerState));
                    }
                    else if (requestCode == ContextualActivityRequestCode.DigitalZoom)
                    {
                        MonitoringViewModel.OnReturnFromDigitalZoom(DigitalZoomState.Deserialize(surfaceManagerState));
                    }                    
                }
            }
        }
        /// <summary>
        /// When a tile request full screen mode event is received in the view model,
        /// we go to the full screen activity.
        /// </summary>
        /// <param name="e"></param>
        private void OnFullScreenTile(LogicalViewFullScreenEvent e)
        {
            // Only live and playback tiles can go full screen; any other tile type throws before
            // anything is registered or started.
            FullScreenState.State tileState;
            // Stays false for live tiles; only playback tiles carry a paused flag.
            bool isPaused = false;
            if (e.TileViewModel is LiveCameraTileViewModel)
            {
                tileState = FullScreenState.State.Live;
            }
            else if (e.TileViewModel is PlaybackCameraTileViewModel)
            {
                tileState = FullScreenState.State.Playback;
                isPaused = (e.TileViewModel as PlaybackCameraTileViewModel).IsPaused;
            }
            else
            {
                throw new Exception("Unhandled tile view model type");
            }
            // Save the tile view model in the object relay & pass the key to the full screen activity
            DependencyResolver.Container.Resolve<IObjectRelay>().Register<EntityTileViewModel>(e.TileViewModel.Entity.Guid.ToString(), e.TileViewModel, 15);
            // The tile's connection id and video timestamp travel with the state so the
            // full-screen view can continue the same stream at the same point.
            var fullScreenState = new FullScreenState { Entity = e.TileViewModel.Entity, TileState = tileState , UtcTimestamp = e.VideoTimestamp , StartStream = true , IsPaused = isPaused , ConnectionId = e.TileViewModel.ConnectionId };
            var intentArgs = new List<IntentParameter>();
            intentArgs.Add(new IntentParameter(IntentParameterType.FullScreenEntity, fullScreenState.Serialize()));

            ICommonViewsProvider commonViewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();

            // The grid is stopped only after the activity is launched; it is resumed through
            // OnActivityResult when the full-screen view returns.
            NavigationProvider.StartActivityForResult(commonViewProvider.FullScreenPageType, intentArgs, ContextualActivityRequestCode.FullScreen);
            MonitoringViewModel.OnStop();
        }

        /// <summary>
        /// Called when the android digital zoom view is requested by the view model.
        /// (When digital zoom is pressed.)
        /// </summary>
        /// <param name="e"></param>
        private void OnStartDigitalZoom(DigitalZoomOnEvent e)
        {
            // The buses share one subscription table: a PTZ mode tile's zoom is PtzModeViewModelWrapper's
            // to relay (its tile is built on that screen's bus, not on this one).
            if (e.Sender is ILivePtzCameraTileViewModelWrapper)
                return;

            // The tile is registered before the activity starts so the digital zoom view can pick
            // it up on creation.
            DependencyResolver.Container.Resolve<IObjectRelay>().RegisterCameraTileViewModel(e.TileViewModel, 15);
            // Save the tile view model in the object relay & pass the key to the digital zoom activity
            var digitalZoomState = new DigitalZoomState { CameraSelectionProperties = e.CameraSelectionProperties, LiveOverviewEnabled = e.LiveOverviewEnabled };
            var intentArgs = new List<IntentParameter>();
            intentArgs.Add(new IntentParameter(IntentParameterType.DigitalZoomEntity, digitalZoomState.Serialize()));

            ICommonViewsProvider commonViewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();

            // Started for a result so the returned DigitalZoomState can be handed to
            // OnReturnFromDigitalZoom.
            NavigationProvider.StartActivityForResult(commonViewProvider.DigitalZoomType, intentArgs,  ContextualActivityRequestCode.DigitalZoom);
            MonitoringViewModel.OnStop();
        }

        /// <summary>
        /// When a start PTZ request event is received in the view model,
        /// we go to the normal PTZ activity.
        /// </summary>
        /// <param name="e"></param>
        private void OnStartPtzMode(StartPtzModeEvent e)
        {
            // The cast gives null for a tile that is not a LiveCameraTileViewModel; PTZ is only
            // expected on live tiles.
            DependencyResolver.Container.Resolve<IObjectRelay>().RegisterLiveCameraTileViewModel(e.TileViewModel as LiveCameraTileViewModel, 15);
            // Save the tile view model in the object relay & pass the key to the PTZ mode activity
            var ptzModeState = new PtzModeState { CameraSelectionProperties = e.CameraSelectionProperties };
            var intentArgs = new List<IntentParameter>();
            intentArgs.Add(new IntentParameter(IntentParameterType.PtzModeEntity, ptzModeState.Serialize()));

            ICommonViewsProvider commonViewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
            // Unlike full screen and digital zoom, no result is requested, so returning from PTZ
            // does not go through OnActivityResult.
            NavigationProvider.NavigateToActivity(commonViewProvider.PtzModePageType, intentArgs, false);
            MonitoringViewModel.OnStop();
        }

        /// <summary>
        /// Initializes the different sub view models properties.
        /// </summary>
        /// <param name="viewModelEntityBrowser"></param>
        /// <param name="viewModelMonitoring"></param>
        public void InitializeChildViewModels(IEntityBrowserViewModel viewModelEntityBrowser, IMonitoringViewModel viewModelMonitoring)
        {
            // Must be called before any bus event or activity result arrives, because the handlers
            // call MonitoringViewModel without a null check.
            EntityBrowserViewModel = viewModelEntityBrowser;
            MonitoringViewModel = viewModelMonitoring;
        }
    }
}
