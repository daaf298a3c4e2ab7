/*
 * Hosts the monitoring screen's single active fragment view model, either live or playback, and
 * swaps it when switch-to-live, switch-to-playback and layout-selected messages arrive on the
 * entity selector's events bus. Each swap goes through the MonitoringFragmentViewModel setter,
 * which saves the outgoing model's state into m_previousState and then disposes that model, so
 * switching back can restore where the user left off. GetStateData packs the current and previous
 * states into one XML document, and Initialize unpacks it, choosing live or playback for each
 * string by which type accepts it. Initialize must run before OnStart, OnStop, GetStateData or
 * IsLiveTileShowing, because these use the fragment model without a null check.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.ScMobile.Android.Core
{

    public class MonitoringViewModel : ViewModelWrapperBase<IMonitoringViewModel>, IMonitoringViewModel
    {
        private readonly MessageBusHandler<LayoutSelectedEvent> m_handlerLayoutSelected;

        private readonly MessageBusHandler<SwitchToLiveEvent> m_handlerSwitchToLive;
        private readonly MessageBusHandler<SwitchToPlaybackEvent> m_handlerSwitchToPlayback;

        private IMonitoringFragmentViewModel m_monitoringFragmentViewModel;
        /// <summary>
        /// State of the fragment view model most recently replaced. The switch methods pass it to
        /// the new model, so going from live to playback and back to live restores the earlier live
        /// state.
        /// </summary>
        private IMonitoringState m_previousState;
        /// <summary>
        /// Guards OnStart and OnStop so that each is forwarded to the fragment model only once per
        /// start/stop transition.
        /// </summary>
        private bool m_started;
        private readonly SubscriptionToken m_tokenLayoutSelected;
        private readonly SubscriptionToken m_tokenSwitchToLive;
        private readonly SubscriptionToken m_tokenSwitchToPlayback;

        public IMonitoringFragmentViewModel MonitoringFragmentViewModel
        {
            get { return m_monitoringFragmentViewModel; }
            private set
            {
                // Assigning the same instance does nothing: no state is saved, nothing is disposed
                // and no change is raised.
                if (m_monitoringFragmentViewModel != value)
                {
                    if (m_monitoringFragmentViewModel != null)
                    {
                        // Read before the Dispose below so the outgoing model's state survives its
                        // replacement. On the first assignment the field is null, so
                        // m_previousState keeps whatever Initialize set.
                        m_previousState = m_monitoringFragmentViewModel.State;
                    }

                    (m_monitoringFragmentViewModel as IDisposable)?.Dispose();

                    m_monitoringFragmentViewModel = value;

                    RaisePropertyChanged(nameof(MonitoringFragmentViewModel));
                }
            }
        }

        public IMessageBus RequestsBus { get; private set; }

        private IEntitySelector EntitySelector { get; set; }
        private ILayoutSelector LayoutSelector { get; set; }

        public MonitoringViewModel(INavigationProvider navigationProvider, IEntitySelector entitySelector, ILayoutSelector layoutSelector) : base(navigationProvider)
        {
            if (navigationProvider == null)
            {
                throw new ArgumentNullException("navigationProvider");
            }
            if (entitySelector == null)
            {
                throw new ArgumentNullException("entitySelector");
            }
            if (layoutSelector == null)
            {
                throw new ArgumentNullException("layoutSelector");
            }

            EntitySelector = entitySelector;
            LayoutSelector = layoutSelector;

            // All three subscriptions below are made on this bus, which is the entity selector's
            // event bus and is also exposed for publishers.
            RequestsBus = EntitySelector.EventsBus;

            m_handlerSwitchToLive = new MessageBusHandler<SwitchToLiveEvent>(OnSwitchToLive);
            m_tokenSwitchToLive = RequestsBus.Subscribe(m_handlerSwitchToLive);

            m_handlerSwitchToPlayback = new MessageBusHandler<SwitchToPlaybackEvent>(OnSwitchToPlayback);
            m_tokenSwitchToPlayback = RequestsBus.Subscribe(m_handlerSwitchToPlayback);

            m_handlerLayoutSelected = new MessageBusHandler<LayoutSelectedEvent>(OnLayoutSelected);
            // The tokens are kept so that Dispose can unsubscribe the handlers.
            m_tokenLayoutSelected = RequestsBus.Subscribe(m_handlerLayoutSelected);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the first Dispose releases the fragment model and the tokens; base.Dispose
            // still runs on every call.
            if (!m_disposed)
            {
                if (disposing)
                {
                    (m_monitoringFragmentViewModel as IDisposable)?.Dispose();
                    m_monitoringFragmentViewModel = null;

                    RequestsBus.Unsubscribe<LayoutSelectedEvent>(m_tokenLayoutSelected);
                    m_tokenLayoutSelected.Dispose();
                    m_tokenSwitchToLive.Dispose();
                    m_tokenSwitchToPlayback.Dispose();
                }
            }

            base.Dispose(disposing);
            m_disposed = true;
        }

        public void OnResume()
        {
            // After OnStop this restarts the fragment model; after an earlier OnStart it does
            // nothing.
            if (!m_started)
            {
                OnStart();
            }
        }

        /// <summary>
        /// Both return handlers forward the full screen or digital zoom result to the current
        /// fragment model, and do nothing when there is none.
        /// </summary>
        public void OnReturnFromDigitalZoom(DigitalZoomState digitalZoomResult)
        {
            m_monitoringFragmentViewModel?.OnReturnFromDigitalZoom(digitalZoomResult);
        }

        public void OnReturnFromFullScreen(FullScreenState fullScreenResult)
        {
            if (m_monitoringFragmentViewModel != null)
            {
                m_monitoringFragmentViewModel.OnReturnFromFullScreen(fullScreenResult);
            }
        }

        public void OnStart()
        {
            if (!m_started)
            {
                m_started = true;
                m_monitoringFragmentViewModel.OnStart();
            }
        }

        public void OnStop()
        {
            if (m_started)
            {
                m_started = false;
                m_monitoringFragmentViewModel.OnStop();
            }
        }

        private void OnLayoutSelected(LayoutSelectedEvent layoutSelectedEvent)
        {
            // A layout can only be loaded into a live model. From playback, the screen first
            // switches to a fresh live model without restoring the saved live state, so the
            // selected layout replaces that state.
            var playbackVm = m_monitoringFragmentViewModel as IPlaybackMonitoringViewModel;

            if (playbackVm != null)
            {
                SwitchToLiveCommand(null, false);
            }

            (MonitoringFragmentViewModel as LiveMonitoringViewModel)?.LoadTileLayout(layoutSelectedEvent.SelectedTileLayout);
        }

        private void OnSwitchToLive(SwitchToLiveEvent e)
        {
            // The buses share one subscription table: a full screen or digital zoom tile's switch is
            // that screen's; this screen follows it on that screen's result.
            if (e.Sender is ITileViewModelWrapper tile && (tile.FullScreen || tile.DigitalZoom))
                return;

            // Passing true makes the new live model receive the saved live state together with the
            // event.
            SwitchToLiveCommand(e, true);
        }

        private void OnSwitchToPlayback(SwitchToPlaybackEvent e)
        {
            // Same rule as OnSwitchToLive: a switch sent from a full screen or digital zoom tile
            // is left to that screen.
            if (e.Sender is ITileViewModelWrapper tile && (tile.FullScreen || tile.DigitalZoom))
                return;

            // Gets the state saved when a playback model was last replaced, or null. For example:
            // the screen starts live, so the first switch to playback starts blank and the setter
            // saves the live state; switching back to live saves the playback state, which the
            // next switch to playback restores here.
            var vm = new PlaybackMonitoringViewModel(NavigationProvider, EntitySelector);
            vm.Initialize(m_previousState as PlaybackMonitoringViewModel.PlaybackMonitoringState, e);

            // The outgoing model's resolution timer is stopped explicitly before the setter
            // replaces the model and disposes it.
            MonitoringFragmentViewModel.StopResolutionTimer();
            MonitoringFragmentViewModel = vm;
            // The layout selection is cleared on entering playback; SwitchToLiveCommand reselects
            // the saved layout on the way back.
            LayoutSelector.UnselectItem();
        }

        public override string GetStateData()
        {
            // Builds a two-level document. The previous state is serialized with its own concrete
            // type's XmlSerializer, and the current model supplies its own state string; both are
            // stored as text in a MonitoringState, which is then serialized. Initialize reverses
            // this.
            var state = new MonitoringState();

            if (m_previousState != null)
            {
                var previousStateBuilder = new StringBuilder();
                using (var writer = new StringWriter(previousStateBuilder))
                {
                    var serializer = new XmlSerializer(m_previousState.GetType());
                    serializer.Serialize(writer, m_previousState);
                    state.SerializedPreviousState = previousStateBuilder.ToString();
                }
            }

            // The inner XML strings are escaped as element text when the outer envelope is
            // serialized.
            state.SerializedCurrentState = m_monitoringFragmentViewModel.GetStateData();

            var stateBuilder = new StringBuilder();
            using (var writer = new StringWriter(stateBuilder))
            {
                var serializer = new XmlSerializer(state.GetType());
                serializer.Serialize(writer, state);
                state.SerializedCurrentState = stateBuilder.ToString();
            }

            return stateBuilder.ToString();
        }

        public void Initialize(string serializedStateData)
        {
            IMonitoringFragmentViewModel viewModel;
            string currentState = null;

            // Null or empty data starts a fresh live screen with no saved previous state.
            if (string.IsNullOrEmpty(serializedStateData))
            {
                viewModel = new LiveMonitoringViewModel(NavigationProvider, EntitySelector, LayoutSelector);
                m_previousState = null;
            }
            else
            {
                MonitoringState overallState;
                using (var writer = new StringReader(serializedStateData))
                {
                    var serializer = new XmlSerializer(typeof(MonitoringState));
                    overallState = serializer.Deserialize(writer) as MonitoringState;
                }

                // The previous state is tried as live first, then as playback. An empty or
                // unrecognized string leaves no previous state rather than failing.
                if (string.IsNullOrEmpty(overallState.SerializedPreviousState))
                {
                    m_previousState = null;
                }
                else if (LiveMonitoringViewModel.CanInitialize(overallState.SerializedPreviousState))
                {
                    m_previousState = LiveMonitoringViewModel.DeserializeState(overallState.SerializedPreviousState);
                }
                else if (PlaybackMonitoringViewModel.CanInitialize(overallState.SerializedPreviousState))
                {
                    m_previousState = PlaybackMonitoringViewModel.DeserializeState(overallState.SerializedPreviousState);
                }
                else
                {
                    m_previousState = null;
                }

                currentState = overallState.SerializedCurrentState;
                // The current state picks the model type the same way. An unrecognized string
                // falls back to a live model initialized with null, as if there were no data.
                if (LiveMonitoringViewModel.CanInitialize(currentState))
                {
                    viewModel = new LiveMonitoringViewModel(NavigationProvider, EntitySelector, LayoutSelector);
                }
                else if (PlaybackMonitoringViewModel.CanInitialize(currentState))
                {
                    viewModel = new PlaybackMonitoringViewModel(NavigationProvider, EntitySelector);
                }
                else
                {
                    viewModel = new LiveMonitoringViewModel(NavigationProvider, EntitySelector, LayoutSelector);
                    currentState = null;
                }
            }

            // The model is initialized before it is assigned, so the setter and property listeners
            // receive a ready model.
            viewModel.Initialize(currentState);
            MonitoringFragmentViewModel = viewModel;
        }

        public bool IsLiveTileShowing()
        {
            return MonitoringFragmentViewModel.IsLiveTileShowing();
        }

        public bool OnBack()
        {
            // Returns false when there is no fragment model; otherwise it returns the model's own
            // answer.
            return m_monitoringFragmentViewModel != null && m_monitoringFragmentViewModel.OnBack();
        }

        /// <summary>
        /// Shared by OnSwitchToLive, which restores the saved live state, and OnLayoutSelected,
        /// which starts blank so that a new layout can be loaded.
        /// </summary>
        private void SwitchToLiveCommand(SwitchToLiveEvent e, bool restoreState)
        {
            var vm = new LiveMonitoringViewModel(NavigationProvider, EntitySelector, LayoutSelector);

            LiveMonitoringViewModel.LiveMonitoringState state = null;
            if (restoreState)
            {
                // Null when the saved state is a playback state or is absent; in that case the new
                // model receives only the event.
                state = m_previousState as LiveMonitoringViewModel.LiveMonitoringState;
                vm.Initialize(state, e);
            }
            else
            {
                vm.Initialize(null);
            }

            MonitoringFragmentViewModel.StopResolutionTimer();
            MonitoringFragmentViewModel = vm;

            // state still holds the live state read before the setter overwrote m_previousState. A
            // Guid.Empty layout id means there is no saved layout to reselect.
            if (restoreState && state != null && state.LayoutId != Guid.Empty)
            {
                LayoutSelector.SelectItem(state.LayoutId);
            }
        }

        /// <summary>
        /// XML envelope written by GetStateData and read by Initialize; each element holds one
        /// inner serialized state as a string.
        /// </summary>
        [XmlRoot("monitoring")]
        public class MonitoringState
        {
            [XmlElement("currentstate")]
            public string SerializedCurrentState { get; set; }

            [XmlElement("previousstate")]
            public string SerializedPreviousState { get; set; }
        }
    }
}
