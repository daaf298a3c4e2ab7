/*
 * Shows one tile full screen, with no status bar or action bar. It is driven by a view model built
 * from a state string, which comes from the saved bundle or else from the launching intent.
 * SetBindings creates the view model and binds its TileViewModel to OnViewModelWrapperChanged,
 * which rebuilds the tile view inside the root layout each time that value changes. The view model
 * is started and stopped with the activity's OnStart and OnStop. OnDestroy disposes the tile, the
 * layout and the view model. OnSaveInstanceState stores the view model's state string for the next
 * OnCreate.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core.ViewModels;

using Logger = Lantedor.Mobile.Core.Diagnostics.Logger;

namespace Lantedor.ScMobile.Android.Core
{
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class PtzModeActivity : BaseActivity
    {
        #region Fields

        private static readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.PtzModeActivity.State";

        private LinearLayout m_ptzModeRootLayout;
        private ITileLayout m_tile;

        #endregion

        #region Properties

        public PtzModeViewModelWrapper ViewModel
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public PtzModeActivity()
        {
            
        }

        #endregion

        #region Activity overrides

        public override void OnLowMemory()
        {
            Logger.TraceWarning("Low memory signal received");

            if (ViewModel != null)
            {
                // The notification is sent only when both the view model and its requests bus
                // exist.
                ViewModel.RequestsBus?.Publish(new LowMemoryNotification(this));
            }

            base.OnLowMemory();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            //Remove notification bar
            Window.RequestFeature(WindowFeatures.ActionBarOverlay);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
            ActionBar.Hide();

            SetContentView(Resource.Layout.ptz_mode);

            string serializedStateData = null;
            if (bundle != null)
                serializedStateData = bundle.GetString(StateData_Bundle_Key);

            // A state string saved in the bundle takes priority over the intent extra.
            if (String.IsNullOrEmpty(serializedStateData))
                serializedStateData = Intent.GetStringExtra(IntentParameterType.PtzModeEntity.ToExtraString());

            m_ptzModeRootLayout = FindViewById<LinearLayout>(Resource.Id.PtzModeLayout);
            m_ptzModeRootLayout.Click += OnLayoutClick;

            // This must run after the root layout is found, because the bound callback adds the
            // tile to that layout.
            SetBindings(serializedStateData);
        }

        protected override void OnDestroy()
        {
            // Each resource is null-checked and cleared after disposal, so a partly created
            // activity is still torn down without error.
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
            // The view model's state string is what SetBindings needs to rebuild the view model
            // after the activity is recreated.
            var stateData = ViewModel.GetStateData();
            outState.PutString(StateData_Bundle_Key, stateData);

            base.OnSaveInstanceState(outState);
        }

        protected override void OnStart()
        {
            Logger.TraceInformation("PtzModeActivity - OnStart");
            // The view model is started before base.OnStart.
            ViewModel.Start();
            base.OnStart();
        }

        protected override void OnStop()
        {
            ViewModel.Stop();
            base.OnStop();
        }

        #endregion

        #region Event handlers

        private void OnLayoutClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when the view model wrapper changes.
        /// </summary>
        /// <param name="viewModelWrapper">The vmWrapper is can be null.</param>
        private void OnViewModelWrapperChanged(ITileViewModelWrapper viewModelWrapper)
        {
            // The new tile is built and added before the old one is disposed, so the old tile is
            // released only after it has left the layout.
            m_ptzModeRootLayout.RemoveAllViews();

            ITileLayout oldTile = m_tile;
            m_tile = null;

            if (viewModelWrapper != null)
            {
                // The factory is resolved from the container on every change, and it may return
                // null, which is logged below.
                m_tile = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(m_ptzModeRootLayout.Context, viewModelWrapper);

                if (m_tile != null)
                {
                    m_tile.SetViewModel(viewModelWrapper);

                    // Both width and height are MatchParent, so the tile fills the whole root
                    // layout.
                    LinearLayout.LayoutParams tileParams = new LinearLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

                    global::Android.Views.View tileView = m_tile as View;
                    m_ptzModeRootLayout.AddView(tileView, tileParams);
                }
                else
                {
                    Logger.TraceError("ITileViewFactory unexpectedly returned a null view");
                }
            }

            if (oldTile != null)
                oldTile.Dispose();
        }
        #endregion

        #region Private methods

        private void SetBindings(string serializedStateData)
        {
            // A null or empty string both throw, so the activity cannot start without an entity
            // parameter.
            if (String.IsNullOrEmpty(serializedStateData))
                throw new ArgumentNullException("serializedStateData", "Full screen activity must be launched with an entity parameter");

            ViewModel = new PtzModeViewModelWrapper(this, serializedStateData);

            var bindingSet = ViewModel.CreateDefaultBindingSet();

            // Each change to TileViewModel, including a change to null, rebuilds the tile view
            // through OnViewModelWrapperChanged.
            bindingSet.BindAction(OnViewModelWrapperChanged, vm => vm.TileViewModel, () => true);
            
        }

        #endregion
    }
}
