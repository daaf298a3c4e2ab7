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
    /// Sollarel call during which the digital zoom view is displayed.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        Exported = false)]
    public class DigitalZoomActivity : BaseActivity
    {
        #region Fields

        /// <summary>
        /// Key under which the view model's serialized state is stored in the saved instance
        /// bundle; it is read back in OnCreate before the launch intent is consulted, so a restored
        /// activity resumes from its own state rather than the launching entity.
        /// </summary>
        private static readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.DigitalZoomActivity.State";
        private ITileLayout m_tile = null;

        #endregion

        #region Properties

        #region IOC

        /// <summary>
        /// Gets or sets the view model wrapper instance.
        /// </summary>
        public DigitalZoomViewModelWrapper ViewModel
        {
            get;
            private set;
        }

        #endregion

        #endregion

        #region BaseActivity implementation

        /// <summary>
        /// Back button pressed.
        /// </summary>
        public override void OnBackPressed()
        {
            this.ViewModel?.OnBackPressed();
        }

        /// <summary>
        /// Create the activity containing the digital zoom view.
        /// </summary>
        /// <param name="bundle">Saved data.</param>
        protected override void OnCreate(Bundle bundle)
        {
            // Full screen mode
            this.Window.RequestFeature(WindowFeatures.ActionBarOverlay);
            // The window flags and system UI visibility are set before base.OnCreate because
            // RequestFeature must run before any content is attached to the window.
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;

            base.OnCreate(bundle);
            // The action bar is hidden right after base.OnCreate, so the tile header alone
            // controls what overlays the video.
            this.ActionBar.Hide();

            // Set our view from the layout resource       
            this.SetContentView(Resource.Layout.digitalzoom);

            // Get the option entity passed to this activity
            string stateBundle = null;
            // A non-null bundle means the activity is being recreated; its saved state then takes
            // priority over the intent extra.
            if (bundle != null)
            {
                // Initial entity is the one that started this activity.
                // State bundle is the one we manage while navigating.
                stateBundle = bundle.GetString(StateData_Bundle_Key);
            }

            // This activity can be started here or from a notfication.
            if (string.IsNullOrEmpty(stateBundle))
            {
                // Falls back to the intent extra on a fresh launch, or when the saved state is
                // missing or empty.
                stateBundle = this.Intent.GetStringExtra(IntentParameterType.DigitalZoomEntity.ToExtraString());
            }

            // SetBindings throws when neither source yields state data, so the activity cannot
            // start without an entity.
            this.SetBindings(stateBundle);

            // Toggle the header visibility on tap of the video only
            this.FindViewById<LinearLayout>(Resource.Id.DigitalZoomLayout).Click += this.OnClick;
        }

        /// <summary>
        /// Called when the activity is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // OnDestroy assumes SetBindings succeeded; ViewModel is cleared afterwards so the
            // binding condition stops forwarding changes to a destroyed activity.
            this.ViewModel.Dispose();
            this.ViewModel = null;
        }

        /// <summary>
        /// Called when the activity has been paused and not yet resumed.
        /// </summary>
        /// <param name="outState">Saved data.</param>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The state is stored as a string so that it survives process recreation and feeds
            // straight back into SetBindings.
            var stateDataAsString = this.ViewModel.GetStateData();
            outState.PutString(StateData_Bundle_Key, stateDataAsString);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Called when the activity is being made visible to the user.
        /// </summary>
        protected override void OnStart()
        {
            // The view model starts before base.OnStart and stops before base.OnStop, so streaming
            // is active only while the activity is visible.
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

        private void OnClick(object sender, EventArgs e)
        {
            // Only tile layouts that support header toggling react to taps; other layouts ignore
            // them.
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

            // The status bar follows the tile header, so both appear and disappear together.
            this.Window.DecorView.SystemUiVisibility = args.TileHeaderVisible
                ? StatusBarVisibility.Visible
                : StatusBarVisibility.Hidden;
        }

        /// <summary>
        /// Called when the fullscreen view model changes.
        /// </summary>
        /// <param name="tileViewModel">The new view model.</param>
        private void OnViewModelWrapperChanged(ITileViewModelWrapper tileViewModel)
        {
            var fullScreenLayout = this.FindViewById<LinearLayout>(Resource.Id.DigitalZoomLayout);

            // The previous tile view is removed before building a new one, so at most one tile is
            // ever shown. A null view model leaves the layout empty, but m_tile still refers to
            // the old tile.
            fullScreenLayout.RemoveAllViews();

            if (tileViewModel != null)
            {
                m_tile = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(fullScreenLayout.Context, tileViewModel);

                if (m_tile != null)
                {
                    // The digital zoom tile always starts its stream immediately, unlike the full
                    // screen tile.
                    m_tile.SetViewModel(tileViewModel, true);

                    var layoutParams1 = new global::Android.Widget.LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                    var view1 = m_tile as View;
                    fullScreenLayout.AddView(view1, layoutParams1);

                    if (m_tile is ITileLayoutHeaderVisibilityCanChange tileLayoutHeaderVisibilityCanChange)
                    {
                        // This subscribes on every view model change and is never unsubscribed, so
                        // each replaced tile stays subscribed.
                        tileLayoutHeaderVisibilityCanChange.TileHeaderVisibilityChanged += OnTileHeaderVisibilityChanged;
                    }
                }
                else
                {
                    // A null view from the factory leaves the layout empty; it is logged and not
                    // thrown.
                    Logger.TraceError("ITileViewFactory unexpectedly returned a null view");
                }
            }
        }

        /// <summary>
        /// Sets bindings between UI and view model.
        /// </summary>
        /// <param name="serializedStateData">The serialized state data.</param>
        private void SetBindings(string serializedStateData)
        {
            if (string.IsNullOrEmpty(serializedStateData))
            {
                // Also thrown for an empty string, not only for null.
                throw new ArgumentNullException(nameof(serializedStateData), "Full screen activity must be launched with an entity parameter");
            }

            this.ViewModel = new DigitalZoomViewModelWrapper(this, serializedStateData);

            // The guard skips binding callbacks once the view model is cleared or the native Java
            // peer is released (Handle is zero).
            this.ViewModel.CreateDefaultBindingSet().BindAction(
                this.OnViewModelWrapperChanged,
                vm => vm.TileViewModel,
                () => this.ViewModel != null && this.Handle != IntPtr.Zero);
        }

        #endregion
    }
}
