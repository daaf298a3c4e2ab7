/*
 * Shows one camera tile full screen in PTZ mode. A serialized state string is read from the saved
 * bundle or, failing that, from the launch intent. `PtzModeViewModelWrapper` is built from it, and
 * a binding rebuilds the tile whenever its `TileViewModel` changes. The view model is started and
 * stopped with the activity, its state is written back on save, and back ends PTZ mode through a
 * command when the tile is a live PTZ camera.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported = false)]
    public class PtzModeActivity : BaseActivity
    {
        #region Private members
        /// <summary>
        /// Bundle key under which `OnSaveInstanceState` stores the view model's serialized state.
        /// </summary>
        static private readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.PtzModeActivity.State";
        private LinearLayout m_ptzModeRootLayout;
        private ITileLayout m_tile;
        #endregion

        #region Properties
        public PtzModeViewModelWrapper ViewModel { get; private set; }
        #endregion

        #region Constructor
        public PtzModeActivity()
            : base()
        {
        }
        #endregion
        #region Activity life cycle
        /// <summary>
        /// Window features and flags are set before `base.OnCreate` and `SetContentView`, because
        /// Android requires `RequestFeature` before any content is added.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            //Let the action bar overlay the content
            Window.RequestFeature(WindowFeatures.ActionBarOverlay);
            //Set StatusBarFlag to FullScreen
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;

            base.OnCreate(bundle);
            ActionBar.Hide();
          
            SetContentView(Resource.Layout.ptz_mode);

            // Saved state is preferred over the intent extra. After recreation this restores the
            // view model's latest state instead of the launch entity.
            var serializedStateData = null as string;
            if (bundle != null)
            {
                serializedStateData = bundle.GetString(StateData_Bundle_Key);
            }

            if (string.IsNullOrEmpty(serializedStateData))
            {
                serializedStateData = Intent.GetStringExtra(IntentParameterType.PtzModeEntity.ToExtraString());
            }

            m_ptzModeRootLayout = FindViewById<LinearLayout>(Resource.Id.PtzModeLayout);
            m_ptzModeRootLayout.Click += OnLayoutClick;
            // `SetBindings` throws if neither source supplied a state string.
            SetBindings(serializedStateData);
        }

        protected override void OnDestroy()
        {
            // After `base.OnDestroy`, the tile, layout and view model are each disposed and
            // nulled. Their null checks let this run even if `OnCreate` stopped early.
            base.OnDestroy();
            if (m_tile != null)
            {
                m_tile.Dispose();
                m_tile = null;
            }

            if (m_ptzModeRootLayout != null)
            {
                m_ptzModeRootLayout.Click -= OnLayoutClick;
                m_ptzModeRootLayout.Dispose();
                m_ptzModeRootLayout = null;
            }

            if (ViewModel != null)
            {
                ViewModel.Dispose();
                ViewModel = null;
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // This needs `ViewModel`, which `SetBindings` creates in `OnCreate`.
            var stateData = ViewModel.GetStateData();
            outState.PutString(StateData_Bundle_Key, stateData);
            base.OnSaveInstanceState(outState);
        }
        
        protected override void OnStart()
        {
            // The view model starts before `base.OnStart` and stops before `base.OnStop`.
            ViewModel.Start();
            base.OnStart();
        }

        protected override void OnStop()
        {
            ViewModel.Stop();
            base.OnStop();
        }

        public override void OnBackPressed()
        {
            // For a live PTZ tile, back runs the stop-PTZ command instead of closing the activity;
            // any other tile gets the default back behaviour.
            if (ViewModel.TileViewModel is ILivePtzCameraTileViewModelWrapper vm)
            {
                vm.StopPtzModeCommand.Execute();
            }
            else
            {
                base.OnBackPressed();
            }

        }
        #endregion

        #region EventHandlers
        private void OnLayoutClick(object sender, EventArgs e) 
        {
        }

        private void OnViewModelWrapperChanged(ITileViewModelWrapper viewModelWrapper)
        {
			// Remove old tile if it exists
			m_ptzModeRootLayout.RemoveAllViews();
			// The old tile is kept aside and disposed only after the new one is built and
			// attached.
			var oldTileLayout = m_tile;
			m_tile = null;

			//Build new Tile from ViewModelWrapper
			if (viewModelWrapper != null)
			{
                // The factory builds a view for the wrapper. If it returns null, the error is
                // logged and the layout stays empty.
                m_tile = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(m_ptzModeRootLayout.Context, viewModelWrapper);
                
                //Set ViewModel to the new tile and add the view
                if (m_tile != null)
				{
					m_tile.SetViewModel(viewModelWrapper);
					// The tile fills the root layout in both directions.
					var tileParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
					var view = m_tile as View;
					m_ptzModeRootLayout.AddView(view, tileParams);
				}
				else
				{
					Logger.TraceError("ITileViewFactory unexpectedly returned a null view");
				}
			}
			if (oldTileLayout != null)
			{
				oldTileLayout.Dispose();
			}
		}
        #endregion

        #region Methods
        private void SetBindings(string serializedStateData)
        {
            if (string.IsNullOrEmpty(serializedStateData))
            {
                // An empty string also raises this exception, not only null.
                throw new ArgumentNullException("serializedStateData", "Full screen activity must be launched with an entity parameter");
            }

            ViewModel = new PtzModeViewModelWrapper(this, serializedStateData);
            var bindingSet = ViewModel.CreateDefaultBindingSet();
            // The guard lets the action run only while the view model exists and the activity's
            // Java handle is non-zero.
            bindingSet.BindAction(OnViewModelWrapperChanged, (PtzModeViewModelWrapper vm) => vm.TileViewModel, () => ViewModel != null && Handle != System.IntPtr.Zero);
        }
        #endregion
    }
}
