using System;

using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

using Fragment = Android.Support.V4.App.Fragment;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Represents the UI fragment for monitoring.
    /// </summary>
    public class MonitoringLayoutFragment : Fragment
    {
        /// <summary>
        /// Resolved from the container on every access rather than cached in a field.
        /// </summary>
        private ILogger Logger => DependencyResolver.Container.Resolve<ILogger>();

        private View m_rootView;

        private IMonitoringViewModel m_viewModel;

        private LinearLayout m_monitoringLayoutParent;

        private IMonitoringLayout m_monitoringLayout;

        /// <summary>
        /// Called when the device configuration changes.
        /// Publishes the new orientation on the view model's request bus.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Runs only after Initialize has set m_viewModel; before that this line throws a
            // NullReferenceException.
            m_viewModel.RequestsBus.Publish(new OrientationChangedEvent(this, newConfig.Orientation));
        }

        /// <summary>
        /// Called when the fragment is no longer in use.
        /// </summary>
        public override void OnDestroy()
        {
            // Null-checked and cleared, so a second OnDestroy, or one without Initialize, does
            // nothing here.
            if (m_viewModel != null)
            {
                m_viewModel.Dispose();
                m_viewModel = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Called when the view created by OnCreateView is detached from the fragment.
        /// </summary>
        public override void OnDestroyView()
        {
            // Views are released here, not in OnDestroy, because the fragment can outlive its view
            // and get a new one from OnCreateView.
            if (m_monitoringLayoutParent != null)
            {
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
        /// Called when the fragment is visible to the user.
        /// </summary>
        public override void OnStart()
        {
            // The view model's own m_started flag makes repeated OnStart calls harmless.
            m_viewModel.OnStart();
            base.OnStart();
        }

        /// <summary>
        /// Called when the fragment is no longer started.
        /// </summary>
        public override void OnStop()
        {
            m_viewModel.OnStop();
            base.OnStop();
        }

        /// <summary>
        /// Called when the fragment is visible to the user and actively running.
        /// </summary>
        public override void OnResume()
        {
            // Restarts monitoring only if it is not already started, for example when OnStart was
            // skipped.
            m_viewModel.OnResume();
            base.OnResume();
        }
        
        /// <summary>
        /// Binds only when the view model is new or different, so calling this twice with the same
        /// instance adds no second binding.
        /// </summary>
        public void Initialize(IMonitoringViewModel viewModel)
        {
            if (m_viewModel == null || m_viewModel != viewModel)
            {
                m_viewModel = viewModel;

                var vmWrapper = viewModel as ViewModelWrapperBase<IMonitoringViewModel>;
                // Only wrapper-based view models get the binding. The guard drops changes that
                // arrive once the Java peer is gone or the view model has been cleared.
                vmWrapper?.CreateDefaultBindingSet()
                    .BindAction(
                        OnMonitoringViewModelChanged,
                        vm => vm.MonitoringFragmentViewModel,
                        () => Handle != IntPtr.Zero && m_viewModel != null && m_monitoringLayoutParent != null);
            }
        }

        /// <summary>
        /// Rebuilds the child layout to match the type of the current fragment view model. Expects
        /// OnCreateView to have run, since it uses m_monitoringLayoutParent and m_rootView.
        /// </summary>
        private void OnMonitoringViewModelChanged(IMonitoringFragmentViewModel newMonitoringViewModel)
        {
            // Free the previous layout if able
            (m_monitoringLayout as IDisposable)?.Dispose();

            // Must follow the Dispose above so the old layout is released before it is detached
            // and replaced.
            m_monitoringLayoutParent.RemoveAllViews();
            // Reads the value from the view model, not from the parameter, so the layout always
            // matches the current state.
            var newViewModel = m_viewModel.MonitoringFragmentViewModel;

            if (newViewModel is ILiveMonitoringViewModel)
            {
                var layout = new LiveMonitoringLayout(m_rootView.Context);
                m_monitoringLayoutParent.AddView(layout, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                m_monitoringLayout = layout;
                layout.Initialize(newViewModel as ILiveMonitoringViewModel);
                // Started here, after the layout is bound, so the layout sees the first updates. A
                // view model of any other type leaves the parent empty and m_monitoringLayout
                // pointing at the disposed layout.
                newViewModel.OnStart();
            }
            else if (newViewModel is IPlaybackMonitoringViewModel)
            {
                var layout = new PlaybackMonitoringLayout(m_rootView.Context);
                m_monitoringLayoutParent.AddView(layout, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                m_monitoringLayout = layout;
                layout.Initialize(newViewModel as IPlaybackMonitoringViewModel);
                newViewModel.OnStart();
            }
        }

        /// <summary>
        /// Create the UI view for this Fragment
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            m_rootView = inflater.Inflate(Resource.Layout.monitoring_layout, container, false);
            m_monitoringLayoutParent = m_rootView.FindViewById<LinearLayout>(Resource.Id.MonitoringLayout);

            return m_rootView;
        }

        /// <summary>
        /// Keeps the height and margins and changes only the width. Example: old 300x500 with
        /// margins 8 becomes 720x500 with margins 8 after ResizeView(720).
        /// </summary>
        public void ResizeView(int availableSpaceWidthPixels)
        {
            // Only recreate the layout params
            var oldLayoutParams = (LinearLayout.LayoutParams)m_monitoringLayoutParent.LayoutParameters;
            var newLayoutParams = new LinearLayout.LayoutParams(availableSpaceWidthPixels, oldLayoutParams.Height);
            newLayoutParams.SetMargins(
                oldLayoutParams.LeftMargin,
                oldLayoutParams.TopMargin,
                oldLayoutParams.RightMargin,
                oldLayoutParams.BottomMargin);

            m_monitoringLayoutParent.LayoutParameters = newLayoutParams;

            // Throws if no layout has been created yet through OnMonitoringViewModelChanged.
            m_monitoringLayout.Resize(availableSpaceWidthPixels);
        }
    }
}
