namespace Lantedor.Sollarel.Android.Core
{
    using Lantedor.Mobile.Core.Android;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Sollarel.Mobile.Core;

    using global::Android.App;
    using global::Android.Content.PM;
    using global::Android.OS;
    using global::Android.Views;
    using global::Android.Widget;

    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Sollarel call during which the video stream is fullscreen.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        Exported = false)]
    public class FullScreenActivity : BaseActivity
    {
        #region Fields

        /// <summary>
        /// Key for the serialized view model state in the saved instance bundle; it is read back
        /// before the intent extra.
        /// </summary>
        private static readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.FullScreenActivity.State";
        private ITileLayout m_tile = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the view model wrapper instance.
        /// </summary>
        public FullScreenViewModelWrapper ViewModel
        {
            get;
            private set;
        }

        #endregion

        #region BaseActivity implementation

        protected override void OnCreate(Bundle bundle)
        {
            // Full screen mode
            this.Window.RequestFeature(WindowFeatures.ActionBarOverlay);
            // Window flags are applied before base.OnCreate because RequestFeature fails once
            // content exists.
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;

            base.OnCreate(bundle);
            this.ActionBar.Hide();

            // Set our view from the layout resource       
            this.SetContentView(Resource.Layout.fullscreen);

            // Get the option entity passed to this activity
            string stateBundle = null;
            // A non-null bundle means the activity is being recreated, and its saved state wins
            // over the intent.
            if (bundle != null)
            {
                // Initial entity is the one that started this activity.
                // State bundle is the one we manage while navigating.
                stateBundle = bundle.GetString(StateData_Bundle_Key);
            }

            // This activity can be started here or from a notfication.
            if (string.IsNullOrEmpty(stateBundle))
            {
                // Used on a fresh launch or when no saved state is present.
                stateBundle = this.Intent.GetStringExtra(IntentParameterType.FullScreenEntity.ToExtraString());
            }

            this.SetBindings(stateBundle);

            // Toggle the header visibility on tap of the video only
            this.FindViewById<LinearLayout>(Resource.Id.FullScreenLayout).Click += this.OnClick;
        }

        private void OnClick(object sender, EventArgs e)
        {
            // Taps toggle the header only on tile layouts that support it.
            if (m_tile is ITileLayoutHeaderVisibilityCanChange tileLayoutHeaderVisibilityCanChange)
            {
                tileLayoutHeaderVisibilityCanChange.ToggleHeaderVisibility();
            }
        }

        /// <summary>
        /// Called when the header visibility of the tile layout changes.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event data.</param>
        private void OnTileHeaderVisibilityChanged(object sender, TileHeaderVisibilityChangedEventArgs args)
        {

            // The status bar visibility mirrors the tile header visibility.
            this.Window.DecorView.SystemUiVisibility = args.TileHeaderVisible
                ? StatusBarVisibility.Visible
                : StatusBarVisibility.Hidden;
        }

        /// <summary>
        /// Called when the fullscreen view model changes.
        /// </summary>
        /// <param name="fullScreenTileViewModel">The new view model.</param>
        private void OnViewModelWrapperChanged(FullScreenViewModelWrapper.FullScreenTileViewModel fullScreenTileViewModel)
        {
            var fullScreenLayout = this.FindViewById<LinearLayout>(Resource.Id.FullScreenLayout);

            // Clearing the layout first keeps a single tile on screen; with a null view model it
            // stays empty.
            fullScreenLayout.RemoveAllViews();

            if (fullScreenTileViewModel != null)
            {
                m_tile = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(fullScreenLayout.Context, fullScreenTileViewModel.TileViewModel);

                if (m_tile != null)
                {
                    // Unlike digital zoom, the wrapper decides whether the stream starts at once.
                    m_tile.SetViewModel(fullScreenTileViewModel.TileViewModel, fullScreenTileViewModel.StartStreamImmediately);

                    var layoutParams1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                    var view1 = m_tile as View;
                    fullScreenLayout.AddView(view1, layoutParams1);

                    if (m_tile is ITileLayoutHeaderVisibilityCanChange tileLayoutHeaderVisibilityCanChange)
                    {
                        // This subscription is added per tile and never removed.
                        tileLayoutHeaderVisibilityCanChange.TileHeaderVisibilityChanged += OnTileHeaderVisibilityChanged;
                    }
                }
                else
                {
                    Logger.TraceError("ITileViewFactory unexpectedly returned a null view");
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // OnDestroy relies on ViewModel having been created in OnCreate.
            this.ViewModel.Dispose();
            this.ViewModel = null;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The serialized string is exactly what SetBindings accepts on recreation.
            var stateDataAsString = this.ViewModel.GetStateData();
            outState.PutString(StateData_Bundle_Key, stateDataAsString);

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Back button pressed.
        /// </summary>
        public override void OnBackPressed()
        {
            this.ViewModel?.OnBackPressed();
        }

        protected override void OnStart()
        {
            // The view model starts before and stops before the base calls, tying the stream to
            // visibility.
            this.ViewModel.Start();
            base.OnStart();
        }

        /// <summary>
        /// Called when the activity is no longer visible to the user.
        /// </summary>
        protected override void OnStop()
        {
            this.ViewModel.Stop();
            base.OnStop();
        }

        #endregion

        #region Internals

        /// <summary>
        /// Sets bindings between UI and view model.
        /// </summary>
        /// <param name="serializedStateData">The serialized state data.</param>
        private void SetBindings(string serializedStateData)
        {
            if (string.IsNullOrEmpty(serializedStateData))
            {
                // Rejects both null and empty state data.
                throw new ArgumentNullException(nameof(serializedStateData), "Full screen activity must be launched with an entity parameter");
            }

            this.ViewModel = new FullScreenViewModelWrapper(this, serializedStateData);

            // Binding callbacks are skipped after ViewModel is cleared or the Java peer is gone.
            this.ViewModel.CreateDefaultBindingSet().BindAction(
                this.OnViewModelWrapperChanged,
                vm => vm.TileViewModel,
                () => this.ViewModel != null && this.Handle != IntPtr.Zero);
        }

        #endregion
    }
}
