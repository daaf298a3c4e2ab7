/*
 * Hosts a single tile in a full-screen, overlaid layout for digital zoom. The tile is described by
 * a serialized state string, which comes from the saved instance bundle when the activity is
 * recreated and otherwise from the launching intent, and this string seeds a
 * DigitalZoomViewModelWrapper. A binding on the wrapper's TileViewModel rebuilds the tile view
 * whenever it changes. Taps on the layout toggle the tile header, and the header's visibility
 * shows or hides the status bar. Start, Stop, back presses and low-memory signals are passed on to
 * the view model.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.IoC;
using System.Linq.Expressions;
using Logger = Lantedor.Mobile.Core.Diagnostics.Logger;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Screen size and orientation changes are handled in place, so rotating the device does not
    /// recreate the activity or rebuild the tile. Exported = false keeps other applications from
    /// launching it.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Exported = false)]
    public class DigitalZoomActivity : BaseActivity
    {
        private static readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.DigitalZoomActivity.State";

        public DigitalZoomViewModelWrapper ViewModel { get; private set; }

        /// <summary>
        /// Back handling is left entirely to the view model, and the base implementation is not
        /// called, so the activity does not finish here on its own.
        /// </summary>
        public override void OnBackPressed()
        {
	        var viewModel = ViewModel;
	        viewModel?.OnBackPressed();
		}

        public override void OnLowMemory()
        {
            Logger.TraceWarning("Low memory signal received");
            ViewModel?.RequestsBus?.Publish(new LowMemoryNotification(this));
            base.OnLowMemory();
        }

        #region Private Fields

        private ITileLayout m_tile;

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Window features must be requested before SetContentView, because Android rejects
            // feature requests made after content has been added.
            Window.RequestFeature(WindowFeatures.ActionBarOverlay);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
			ActionBar.Hide();
			
            SetContentView(Resource.Layout.digitalzoom);

            string serializedStateData = null;
            if (bundle != null)
            {
                serializedStateData = bundle.GetString(StateData_Bundle_Key);
            }
            // An empty or missing saved value falls back to the intent extra. If both are empty,
            // SetBindings throws.
            if (string.IsNullOrEmpty(serializedStateData))
            {
                serializedStateData = Intent.GetStringExtra(IntentParameterType.DigitalZoomEntity.ToExtraString());
            }
            SetBindings(serializedStateData);

            // Click on the layout to toggle the header visibility
            LinearLayout layout = FindViewById<LinearLayout>(Resource.Id.DigitalZoomLayout);
            layout.Click += OnClick;
		}

		protected override void OnDestroy()
        {
            base.OnDestroy();

            ViewModel.Dispose();
            ViewModel = null;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Serialize the screen data and store it in the outgoing bundle. This data will be restored when starting a new instance after destroying it.
            // Note that if the task finishes we won't have any data to serialize and the OnCreate won't have any data to restore.
            string serializedStateData = ViewModel.GetStateData();
            // Saving the current state lets a recreated instance restore the same tile through the
            // bundle path in OnCreate.
            outState.PutString(StateData_Bundle_Key, serializedStateData);

            base.OnSaveInstanceState(outState);
        }

        protected override void OnStart()
        {
            // The view model is started before the base OnStart call and stopped before the base
            // OnStop call.
            ViewModel.Start();
            base.OnStart();
        }

        protected override void OnStop()
        {
            ViewModel.Stop();
            base.OnStop();
        }

        void OnClick(object sender, EventArgs e)
        {
            if (m_tile != null && m_tile is ITileLayoutHeaderVisibilityCanChange)
            {
                (m_tile as ITileLayoutHeaderVisibilityCanChange).ToggleHeaderVisibility();
            }
        }

        void OnTileHeaderVisibilityChanged(object sender, TileHeaderVisibilityChangedEventArgs args)
        {
	        Window.DecorView.SystemUiVisibility = args.TileHeaderVisible
		        ? StatusBarVisibility.Visible
		        : StatusBarVisibility.Hidden;
        }

        private void OnViewModelWrapperChanged(Tuple<ITileViewModelWrapper, bool> tileViewModel)
        {
            LinearLayout tileLayout = FindViewById<LinearLayout>(Resource.Id.DigitalZoomLayout);
            // Any previous tile view is removed first, so each change shows at most one tile. A
            // null tuple or a null Item1 leaves the layout empty.
            tileLayout.RemoveAllViews();

            if (tileViewModel?.Item1 != null)
            {
                m_tile = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(tileLayout.Context, tileViewModel.Item1);
                if (m_tile != null)
                {
                    m_tile.SetViewModel(tileViewModel.Item1, tileViewModel.Item2);
                    LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                    View rootView = m_tile as View;
                    tileLayout.AddView(rootView, layoutParams);

                    if (m_tile is ITileLayoutHeaderVisibilityCanChange)
                    {
                        (m_tile as ITileLayoutHeaderVisibilityCanChange).TileHeaderVisibilityChanged += OnTileHeaderVisibilityChanged;
                    }
                }
                else
                {
                    Logger.TraceError("ITileViewFactory unexpectedly returned a null view");
                }
            }
        }

        private void SetBindings(string serializedStateData)
        {
            if (string.IsNullOrEmpty(serializedStateData))
            {
                throw new ArgumentNullException(nameof(serializedStateData), "Full screen activity must be launched with an entity parameter");
            }

            ViewModel = new DigitalZoomViewModelWrapper(this, serializedStateData);
            // The guard stops the callback once OnDestroy has cleared ViewModel or the activity's
            // Java handle has been released, so no view work runs on a torn-down activity.
            ViewModel.CreateDefaultBindingSet().BindAction(OnViewModelWrapperChanged, vm => vm.TileViewModel, () => ViewModel != null && Handle != IntPtr.Zero);
        }

    }
}
