/*
 * Hosts a monitoring layout inside a fragment and swaps it whenever the monitoring view model
 * exposes a new inner view model. OnCreateView inflates the root and finds the container.
 * Initialize then stores the view model and binds to its MonitoringFragmentViewModel; on each
 * change the previous layout is disposed and a live or playback layout is built for the new model.
 * Start, resume and stop calls are forwarded to the view model, which is disposed when the
 * fragment is destroyed. Initialize must run before OnStart, OnResume, OnStop or a configuration
 * change, since these use the stored view model without a null check.
 */
using System;

using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Mvvm;
using Fragment = Android.Support.V4.App.Fragment;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Fragment that contains the monitoring layout inside.
    /// The owner of this fragment must call Initialize(IMonitoring) after the fragment has been attached to an Activity and
    /// before parent Activity is resumed. 
    /// This fragment contains the logic to swicth between live and playback monitoring layout selection according to the IMonitoring
    /// view model type.
    /// </summary>
    public class MonitoringLayoutFragment 
        : Fragment
    {
        private View m_rootView;
        private IMonitoringViewModel m_viewModel;
        private LinearLayout m_monitoringLayoutParent;
        private IMonitoringLayout m_monitoringLayout;

         
        /// <summary>
        /// Publishes the new orientation on the view model's request bus.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            m_viewModel.RequestsBus.Publish(new OrientationChangedEvent(this, newConfig.Orientation));
        }

        /// <summary>
        /// Disposes the view model and drops the reference, so a later Initialize call with any
        /// model takes the replacement path.
        /// </summary>
        public override void OnDestroy()
        {
            if (m_viewModel != null)
            {
                m_viewModel.Dispose();
                m_viewModel = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Releases the managed wrappers of the inflated views; OnCreateView sets them again if the
        /// view is recreated.
        /// </summary>
        public override void OnDestroyView()
        {
            if (m_monitoringLayoutParent != null)
            {
                // Will delete just this android wrapper object but not the underlying IMonitoringLayout.
                // The later one got deleted as a result of viewModel.OnStop.
                m_monitoringLayoutParent.Dispose();
                m_monitoringLayoutParent = null;
            }

            if (m_rootView != null)
            {
                m_rootView.Dispose();
                m_rootView = null;
            }

            base.OnDestroyView();
        }

        /// <summary>
        /// In OnStart, OnStop and OnResume alike, the view model is notified before the base
        /// fragment call.
        /// </summary>
        public override void OnStart()
        {
            m_viewModel.OnStart();
            base.OnStart();
        }

        public override void OnStop()
        {
            m_viewModel.OnStop();
            base.OnStop();
        }

        public override void OnResume()
        {
            m_viewModel.OnResume();
            base.OnResume();
        }

        /// <summary>
        /// Binding is set up only when the model is a new instance and is a
        /// ViewModelWrapperBase&lt;IMonitoringViewModel&gt;. Calling again with the same instance
        /// does nothing. A model of any other type is stored, but this method never builds a layout
        /// for it.
        /// </summary>
        public void Initialize(IMonitoringViewModel viewModel)
        {
            if (m_viewModel == null || m_viewModel != viewModel)
            {
                m_viewModel = viewModel;
                var viewModelWrapper = viewModel as ViewModelWrapperBase<IMonitoringViewModel>;
                if (viewModelWrapper != null)
                {
                    // The guard keeps the callback from running before OnCreateView has found the
                    // container, since the handler adds views to it.
                    viewModelWrapper.CreateDefaultBindingSet()
                        .BindAction<IMonitoringFragmentViewModel>(OnMonitoringViewModelChanged,
                            vm => vm.MonitoringFragmentViewModel, (() => m_monitoringLayoutParent != null));
                    // The binding acts on changes only: a model already there is shown now.
                    if (viewModel.MonitoringFragmentViewModel != null && m_monitoringLayoutParent != null) OnMonitoringViewModelChanged(viewModel.MonitoringFragmentViewModel);
                }
            }
        }

        /// <summary>
        /// Reads the inner model from the stored view model rather than from the argument.
        /// </summary>
        private void OnMonitoringViewModelChanged(IMonitoringFragmentViewModel newMonitoringViewModel)
        {
            // The old layout is disposed and its views removed before a new one is added, so the
            // container holds at most one layout at a time.
            var disposable = m_monitoringLayout as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }

            m_monitoringLayoutParent.RemoveAllViews();

            var monitoringViewModel = m_viewModel.MonitoringFragmentViewModel;
            var liveMonitoringViewModel = monitoringViewModel as ILiveMonitoringViewModel;
            // A live model gets a LiveMonitoringLayout and a playback model gets a
            // PlaybackMonitoringLayout, each filling the container; any other type leaves the
            // container empty.
            if (liveMonitoringViewModel != null)
            {
                var liveMonitoringLayout = new LiveMonitoringLayout(m_rootView.Context);
                m_monitoringLayoutParent.AddView(liveMonitoringLayout, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent));
                m_monitoringLayout = liveMonitoringLayout;
                liveMonitoringLayout.Initialize(monitoringViewModel as ILiveMonitoringViewModel);
                // The inner model is started only after its layout has been initialized with it.
                monitoringViewModel.OnStart(); 
            }
            else
            {
                var playbackMonitoringViewModel = monitoringViewModel as IPlaybackMonitoringViewModel;
                if (playbackMonitoringViewModel != null)
                {
                    var playbackMonitoringLayout = new PlaybackMonitoringLayout(m_rootView.Context);
                    m_monitoringLayoutParent.AddView(playbackMonitoringLayout, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent));
                    m_monitoringLayout = playbackMonitoringLayout;
                    playbackMonitoringLayout.Initialize(monitoringViewModel as IPlaybackMonitoringViewModel);
                    monitoringViewModel.OnStart();
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with attachToRoot set to false, since the fragment framework attaches the
            // returned view itself.
            m_rootView = inflater.Inflate(Resource.Layout.monitoring_layout, container, false);
            m_monitoringLayoutParent = m_rootView.FindViewById<LinearLayout>(Resource.Id.MonitoringLayout);
            return m_rootView;
        }

        /// <summary>
        /// Sets the container width to the given number of pixels while keeping its height and
        /// margins, then passes the width to the inner layout. For example, 720 pixels with 8-pixel
        /// margins yields a container 720 pixels wide with the same 8-pixel margins.
        /// </summary>
        public void ResizeView(int availableSpaceWidthPixels)
        {
            // Assumes the container sits in a FrameLayout; the old parameters supply the height
            // and margins for the replacement.
            var currentLayoutParams = m_monitoringLayoutParent.LayoutParameters as FrameLayout.LayoutParams;         
            var newLayoutParams = new FrameLayout.LayoutParams(availableSpaceWidthPixels, currentLayoutParams.Height);
            newLayoutParams.SetMargins(currentLayoutParams.LeftMargin, currentLayoutParams.TopMargin, currentLayoutParams.RightMargin, currentLayoutParams.BottomMargin);
            m_monitoringLayoutParent.LayoutParameters = newLayoutParams;

            m_monitoringLayout.Resize(availableSpaceWidthPixels);
        }
    }
}
