/*
 * Keeps one active child view model for the monitoring screen, either live or playback, and
 * replaces it when a SwitchToLiveEvent or SwitchToPlaybackEvent arrives on the entity selector's
 * event bus. Every replacement goes through the MonitoringFragmentViewModel setter. The setter
 * saves the outgoing child's state as the previous state, disposes that child and raises a
 * property change, and the fragment's binding answers it by rebuilding its layout. Initialize must
 * run before OnStart, OnResume or OnStop, because those call the child without a null check.
 * GetStateData and Initialize carry the current and previous states through a nested XML round
 * trip.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Android.OS;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;

using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Provides a ViewModel that exposes functionality for a monitoring fragments.
    /// </summary>
    public class MonitoringViewModel : ViewModelWrapperBase<IMonitoringViewModel>, IMonitoringViewModel
    {
        /// <summary>
        /// Fragment view model
        /// </summary>
        public IMonitoringFragmentViewModel MonitoringFragmentViewModel
        {
            get { return m_monitoringFragmentViewModel; }
            private set
            {
                // Assigning the instance that is already set does nothing, so no state is saved
                // and no property change is raised.
                if (m_monitoringFragmentViewModel != value)
                {
                    if (m_monitoringFragmentViewModel != null)
                    {
                        // The state is read before the old child is disposed below. A later switch
                        // back to that kind of view uses it to restore.
                        m_previousState = m_monitoringFragmentViewModel.State;
                    }

                    (m_monitoringFragmentViewModel as IDisposable)?.Dispose();
                    m_monitoringFragmentViewModel = value;
                    // The fragment's binding reacts to this name by freeing the old layout and
                    // building one that matches the new child's type.
                    RaisePropertyChanged("MonitoringFragmentViewModel");
                }
            }
        }

        /// <summary>
        /// Message bus on which this entity selector process events 
        /// </summary>
        public IMessageBus RequestsBus { get; private set; }

        private IEntitySelector Selector { get; set; }

        // Events
        private readonly MessageBusHandler<SwitchToLiveEvent> m_handlerSwitchToLive;

        private readonly MessageBusHandler<SwitchToPlaybackEvent> m_handlerSwitchToPlayback;

        /// <summary>
        /// Tokens returned by Subscribe, kept so Dispose can remove both handlers.
        /// </summary>
        private readonly SubscriptionToken m_tokenSwitchToLive;

        private readonly SubscriptionToken m_tokenSwitchToPlayback;

        /// <summary>
        /// Tag used when logging
        /// </summary>
        private const string TAG = nameof(MonitoringViewModel);

        /// <summary>
        /// Set by OnStart and cleared by OnStop, so repeated lifecycle calls reach the child only
        /// once per transition.
        /// </summary>
        private bool m_started;
        private IMonitoringFragmentViewModel m_monitoringFragmentViewModel;
        /// <summary>
        /// State of the child replaced most recently. It is null at first start, and whenever saved
        /// data held no previous state or a kind neither view model recognizes.
        /// </summary>
        private IMonitoringState m_previousState;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationProvider">The navigation provider instance</param>
        /// <param name="selector">Entity selector reference</param>
        public MonitoringViewModel(
            INavigationProvider navigationProvider,
            IEntitySelector selector)
            : base(navigationProvider)
        {
            if (navigationProvider == null)
            {
                throw new ArgumentNullException(nameof(navigationProvider));
            }
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            Selector = selector;
            // Switch events and the fragment's orientation requests share the selector's bus, so
            // all of them reach the same subscribers.
            RequestsBus = Selector.EventsBus;

            m_handlerSwitchToLive = new MessageBusHandler<SwitchToLiveEvent>(OnSwitchToLive);
            m_tokenSwitchToLive = RequestsBus.Subscribe(m_handlerSwitchToLive);

            m_handlerSwitchToPlayback = new MessageBusHandler<SwitchToPlaybackEvent>(OnSwitchToPlayback);
            m_tokenSwitchToPlayback = RequestsBus.Subscribe(m_handlerSwitchToPlayback);
        }

        /// <summary>
        /// The current fragment view model is disposed and the bus subscriptions made in the
        /// constructor are removed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Each subscription is removed before its token is disposed. The child is then
            // disposed directly rather than through the setter, so no property change is raised
            // and m_previousState is left as it is.
            if (!m_disposed)
            {
                if (disposing)
                {
                    RequestsBus.Unsubscribe<SwitchToLiveEvent>(m_tokenSwitchToLive);
                    m_tokenSwitchToLive.Dispose();

                    RequestsBus.Unsubscribe<SwitchToPlaybackEvent>(m_tokenSwitchToPlayback);
                    m_tokenSwitchToPlayback.Dispose();

                    (m_monitoringFragmentViewModel as IDisposable)?.Dispose();
                    m_monitoringFragmentViewModel = null;
                }
            }
            base.Dispose(disposing);

            m_disposed = true;
        }

        /// <summary>
        /// If OnStart already ran, this does nothing, so the fragment's OnStart followed by
        /// OnResume starts the child only once; after OnStop, resume starts it again.
        /// </summary>
        public void OnResume()
        {
            if (!m_started)
            {
                OnStart();
            }
        }

        /// <summary>
        /// Both return handlers forward the result to the current child, and they do nothing before
        /// Initialize has set one.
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

        /// <summary>
        /// Start monitoring
        /// </summary>
        public void OnStart()
        {
            // Requires the child that Initialize sets.
            if (!m_started)
            {
                m_started = true;
                m_monitoringFragmentViewModel.OnStart();
            }
        }

        /// <summary>
        /// Stop monitoring
        /// </summary>
        public void OnStop()
        {
            if (m_started)
            {
                m_started = false;
                m_monitoringFragmentViewModel.OnStop();
            }
        }

        /// <summary>
        /// The new live view gets m_previousState only when it is a LiveMonitoringState; otherwise
        /// the as cast passes null. Example: live, then playback, then live again. On the second
        /// switch m_previousState is the live state saved at the first switch, so the live view
        /// returns to how it was, and the setter then saves the playback state as previous.
        /// </summary>
        private void OnSwitchToLive(SwitchToLiveEvent e)
        {
            var liveViewModel = new LiveMonitoringViewModel(NavigationProvider, Selector);
            liveViewModel.Initialize(m_previousState as LiveMonitoringViewModel.LiveMonitoringState, e);
            // Stops the outgoing child's timer before the setter disposes it. m_started is
            // unchanged, and the fragment's layout rebuild calls OnStart on the new child.
            MonitoringFragmentViewModel.StopResolutionTimer();
            MonitoringFragmentViewModel = liveViewModel;
        }
        
        /// <summary>
        /// Mirrors OnSwitchToLive for playback; a previous state that is not a
        /// PlaybackMonitoringState reaches Initialize as null.
        /// </summary>
        private void OnSwitchToPlayback(SwitchToPlaybackEvent e)
        {
            var playbackViewModel = new PlaybackMonitoringViewModel(NavigationProvider, Selector);
            playbackViewModel.Initialize(m_previousState as PlaybackMonitoringViewModel.PlaybackMonitoringState, e);
            MonitoringFragmentViewModel.StopResolutionTimer();
            MonitoringFragmentViewModel = playbackViewModel;
        }

        /// <summary>
        /// Produces XML whose root holds two strings. One is the previous state, serialized with
        /// its runtime type; the other is the child's own state data. Both inner strings are stored
        /// as element text, so the serializer escapes them rather than nesting elements.
        /// </summary>
        public override string GetStateData()
        {
            var monitoringState = new MonitoringState();

            if (m_previousState != null)
            {
                var previousSb = new StringBuilder();
                using (var writer = new StringWriter(previousSb))
                {
                    var previousStateSerializer = new XmlSerializer(m_previousState.GetType());
                    previousStateSerializer.Serialize(writer, m_previousState);
                    monitoringState.SerializedPreviousState = previousSb.ToString();
                }
            }

            // Requires a child. The wrapper below is serialized only after this string is
            // obtained.
            monitoringState.SerializedCurrentState = m_monitoringFragmentViewModel.GetStateData();

            var sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                var serializer = new XmlSerializer(monitoringState.GetType());
                serializer.Serialize(writer, monitoringState);
                monitoringState.SerializedCurrentState = sb.ToString();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Chooses the child from three sources in order. A notification bundle asking for playback
        /// wins even when saved state exists. Otherwise empty saved state gives a fresh live view.
        /// Otherwise the XML written by GetStateData decides the child type and the previous state.
        /// </summary>
        public void Initialize(string serializedStateData, Bundle data)
        {
            IMonitoringFragmentViewModel viewModel;
            string mainWindowStateData = null;
            bool openAsPlaybackFromMotion = false;
            NotificationActionType actionType;
            // The action type is compared only when the helper reports that it found one.
            if (data != null && NotificationsHelper.GetNotificationActionType(data, out actionType) && actionType == NotificationActionType.playback)
            {
                openAsPlaybackFromMotion = true;
            }
            
            if (String.IsNullOrEmpty(serializedStateData) && !openAsPlaybackFromMotion)
            {
                // No state -> Standard uninitialized live monitoring (the start of the app)
                viewModel = new LiveMonitoringViewModel(NavigationProvider, Selector);
                m_previousState = null;
            }
            else if (openAsPlaybackFromMotion)
            {
                viewModel = new PlaybackMonitoringViewModel(NavigationProvider, Selector);
                m_previousState = null;

                // If any of the three notification reads below fails, mainWindowStateData stays
                // null and the playback view is initialized without state data.
                Guid cameraGuid = Guid.Empty;
                DateTime cameraMotionTime = DateTime.Now;
                Guid connectionId = Guid.Empty;
                int accountId = 0;
                // Read the motion data from the notification.
                if (NotificationsHelper.GetCameraMotionCameraGuid(data, out cameraGuid)
                    && NotificationsHelper.GetCameraMotionTime(data, out cameraMotionTime)
                    && NotificationsHelper.GetCameraMotionAccountId(data, out accountId))
                {
                    // Prepare the serializedData - this is a PlaybackMonitoringState.
                    var playbackState = new PlaybackMonitoringViewModel.PlaybackMonitoringState
                    {
                        ConnectionId = connectionId,
                        UtcTimestamp = cameraMotionTime
                    };

                    // The motion time becomes the timestamp of a PlaybackMonitoringState, which is
                    // serialized to XML and passed below as the playback view's initial state
                    // data.
                    using (var writer = new StringWriter())
                    {
                        var serializer = new XmlSerializer(typeof(PlaybackMonitoringViewModel.PlaybackMonitoringState));
                        serializer.Serialize(writer, playbackState);
                        mainWindowStateData = writer.ToString();
                    }
                }
            }
            else
            {
                // State saved need to find out if it is the same as what we already have
                MonitoringState monitoringState;
                using (StringReader reader = new StringReader(serializedStateData))
                {
                    var serializer = new XmlSerializer(typeof(MonitoringState));
                    monitoringState = serializer.Deserialize(reader) as MonitoringState;
                }

                // Each view model is asked in turn whether it can read the string, live first. A
                // string neither recognizes is dropped.
                if (String.IsNullOrEmpty(monitoringState.SerializedPreviousState))
                {
                    m_previousState = null;
                }
                else if (LiveMonitoringViewModel.CanInitialize(monitoringState.SerializedPreviousState))
                {
                    m_previousState = LiveMonitoringViewModel.DeserializeState(monitoringState.SerializedPreviousState);
                }
                else if (PlaybackMonitoringViewModel.CanInitialize(monitoringState.SerializedPreviousState))
                {
                    m_previousState = PlaybackMonitoringViewModel.DeserializeState(monitoringState.SerializedPreviousState);
                }
                else
                {
                    m_previousState = null;
                }

                mainWindowStateData = monitoringState.SerializedCurrentState;
                // The current state picks the child in the same way; an unrecognized string falls
                // back to a fresh live view with no data.
                if (LiveMonitoringViewModel.CanInitialize(mainWindowStateData))
                {
                    viewModel = new LiveMonitoringViewModel(NavigationProvider, Selector);
                }
                else if (PlaybackMonitoringViewModel.CanInitialize(mainWindowStateData))
                {
                    viewModel = new PlaybackMonitoringViewModel(NavigationProvider, Selector);
                }
                else
                {
                    viewModel = new LiveMonitoringViewModel(NavigationProvider, Selector);
                    mainWindowStateData = null;
                }

            }

            // If an earlier call already set a child, the setter saves that child's state as
            // m_previousState, replacing the value chosen above.
            viewModel.Initialize(mainWindowStateData);
            MonitoringFragmentViewModel = viewModel;
        }

        /// <summary>
        /// Called when the user wants to go back from the current stack, meaning that the user is similate the back button.
        /// </summary>
        /// <returns>Whether back was handled in the current view model</returns>
        public bool OnBack()
        {
            // Returns false when there is no child, leaving back handling to the caller.
            return m_monitoringFragmentViewModel != null && m_monitoringFragmentViewModel.OnBack();
        }

        /// <summary>
        /// Wrapper written by GetStateData and read by Initialize; both elements hold XML strings
        /// as text.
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
