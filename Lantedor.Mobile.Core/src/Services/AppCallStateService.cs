/*
 * Holds the app's current call state and video flag and broadcasts them to every aggregated
 * IAppCallStateListener. Listeners that register later get the current values replayed when they
 * arrive, and UpdateCallState notifies only when something actually changed.
 */
using Lantedor.Mobile.Core.Events;

namespace Lantedor.Mobile.Core.Services
{
    internal class AppCallStateService : AggregatedService<IAppCallStateListener>, IAppCallStateService, IDisposable
    {
        private AppCallState _currentCallState;
        private bool _isUsingVideo;

        public AppCallStateService(
            AggregatedServiceAddedEvent aggregatedServiceAddedEvent,
            IServiceLocator serviceLocator
        )
            : base(aggregatedServiceAddedEvent, serviceLocator)
        {
            _currentCallState = AppCallState.NotInCall;
        }

        protected override void OnServicesAdded(IEnumerable<IAppCallStateListener> services)
        {
            foreach (IAppCallStateListener appCallStateListener in services)
            {
                // A late-added listener is told the stored state at once, so it starts in sync;
                // before any update this is NotInCall with video false.
                appCallStateListener.OnCallStateChanged(_currentCallState, _isUsingVideo);
            }
        }

        public void UpdateCallState(AppCallState state, bool isUsingVideo)
        {
            if (_currentCallState == state && _isUsingVideo == isUsingVideo)
                return;

            _currentCallState = state;
            _isUsingVideo = isUsingVideo;

            foreach (IAppCallStateListener appCallStateListener in AggregatedServiceItems)
            {
                appCallStateListener.OnCallStateChanged(state, isUsingVideo);
            }
        }
    }
}
