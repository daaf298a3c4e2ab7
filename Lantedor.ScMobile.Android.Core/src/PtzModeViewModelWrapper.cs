using System;
using System.Diagnostics;
using System.Collections.Generic;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Tracking;
using Lantedor.ScMobile.Core.ViewModels;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    public class PtzModeViewModelWrapper : ViewModelWrapperBase<PtzModeViewModelWrapper>
    {
        [Dependency]
        private IScMobileTracker ScMobileTracker { get; set; }

        private readonly Stopwatch m_stopwatch = new Stopwatch();

        private MessageBusHandler<DigitalZoomOnEvent> m_handlerDigitalZoomOn;
        private MessageBusHandler<StopPtzModeEvent> m_handlerStopPtzMode;
        private PtzModeState m_initializationData;
        private ITileViewModelWrapper m_tileViewModel;
        private SubscriptionToken m_tokenDigitalZoomOn;
        private SubscriptionToken m_tokenStopPtzMode;

        public IMessageBus RequestsBus { get; private set; }

        public ITileViewModelWrapper TileViewModel
        {
            get { return m_tileViewModel; }
            set
            {
                if (m_tileViewModel != value)
                {
                    ITileViewModelWrapper oldValue = m_tileViewModel;
                    m_tileViewModel = value;
                    RaisePropertyChanged(nameof(TileViewModel));

                    oldValue?.Dispose();
                }
            }
        }

        /// <summary>
        /// Dependencies must be resolved before subscribing, because the tracker is used by Stop.
        /// </summary>
        public PtzModeViewModelWrapper(INavigationProvider navProvider, string serializedInitData)
            : base(navProvider)
        {
            DependencyBuilderExtensions.ResolveAllDependencies(this);

            RequestsBus = DependencyResolver.Container.Resolve<IMessageBus>();

            m_handlerStopPtzMode = new MessageBusHandler<StopPtzModeEvent>(OnStopPtzMode);
            m_tokenStopPtzMode = RequestsBus.Subscribe(m_handlerStopPtzMode);

            m_handlerDigitalZoomOn = new MessageBusHandler<DigitalZoomOnEvent>(OnStartDigitalZoom);
            m_tokenDigitalZoomOn = RequestsBus.Subscribe(m_handlerDigitalZoomOn);

            // Init data is only parsed here. The tile is built later by Start.
            m_initializationData = PtzModeState.Deserialize(serializedInitData);
        }

        protected override void Dispose(bool disposing)
        {
            // Sets the disposed flag itself, so the base Dispose is reached only once.
            if (m_disposed)
                return;

            m_disposed = true;

            // Runs even when finalizing, so the PTZ session duration is still reported.
            Stop();

            if (disposing)
            {
                m_tokenStopPtzMode.Dispose();
                m_tokenDigitalZoomOn.Dispose();
            }

            base.Dispose(disposing);
        }

        private void OnStartDigitalZoom(DigitalZoomOnEvent e)
        {
            // Hands the live tile to the object relay before navigating, so the digital zoom
            // screen can pick it up. A tile that is not a LiveCameraTileViewModel is passed as
            // null.
            ObjectRelayHelper.RegisterLiveCameraTileViewModel(DependencyResolver.Container.Resolve<IObjectRelay>(), e.TileViewModel as LiveCameraTileViewModel, 15);

            DigitalZoomState digitalZoomState = new DigitalZoomState
            {
                PtzMode = true,
                CameraSelectionProperties = e.CameraSelectionProperties
            };

            var extras = new List<IntentParameter>();
            extras.Add(new IntentParameter(IntentParameterType.DigitalZoomEntity, digitalZoomState.Serialize()));

            var viewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();

            NavigationProvider.StartActivityForResult(viewProvider.DigitalZoomType, extras, ContextualActivityRequestCode.DigitalZoom);
        }

        private void OnStopPtzMode(StopPtzModeEvent e)
        {
            // The tile is relayed back before returning, so the previous screen can reuse it.
            ObjectRelayHelper.RegisterLiveCameraTileViewModel(DependencyResolver.Container.Resolve<IObjectRelay>(), e.TileViewModel as LiveCameraTileViewModel, 15);
            NavigationProvider.NavigateBack();
        }

        public override string GetStateData()
        {
            CameraSelectionProperties cameraSelectionProperties = null;

            // Before Start there is no tile, so the saved state has a null selection.
            if (m_tileViewModel != null)
                cameraSelectionProperties = m_tileViewModel.CameraSelectionProperty;

            PtzModeState state = new PtzModeState
            {
                CameraSelectionProperties = cameraSelectionProperties
            };

            return state.Serialize();
        }

        /// <summary>
        /// Restart resets the session timer each time PTZ mode starts, so only the latest session
        /// is measured.
        /// </summary>
        public void Start()
        {
            m_stopwatch.Restart();

            CameraSelectionProperties cameraSelectionProperties = m_initializationData.CameraSelectionProperties;

            ITileViewModelWrapper viewModel = TileViewModelFactory.BuildForPtzMode(NavigationProvider, cameraSelectionProperties, RequestsBus);

            viewModel.FullScreen = true;

            // Assigning through the property disposes any tile built earlier.
            TileViewModel = viewModel;
        }

        /// <summary>
        /// The duration is sent at most once per Start, because the stopwatch stops after sending.
        /// </summary>
        public void Stop()
        {
            if (m_stopwatch.IsRunning)
            {
                m_stopwatch.Stop();
                ScMobileTracker.SendPtzSessionDuration(m_stopwatch.Elapsed);
            }

            // The tile is disposed but the field stays set, so a later Stop disposes it again.
            m_tileViewModel?.Dispose();
        }
    }
}
