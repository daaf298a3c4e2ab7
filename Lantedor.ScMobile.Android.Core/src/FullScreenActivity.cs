/*
 * Shows one tile filling the screen, with the status bar and action bar hidden. The tile's
 * serialized state comes from the saved bundle when the activity is recreated, and otherwise from
 * the intent's FullScreenEntity extra, and it seeds a FullScreenViewModelWrapper. Each change of
 * the wrapper's TileViewModel rebuilds the tile view through ITileViewFactory. Tapping the layout
 * toggles the tile header, the header's visibility drives the status bar, and the view model is
 * started and stopped along with the activity.
 */
using System;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.App;
using Lantedor.Mobile.Core.IoC;
using Logger = Lantedor.Mobile.Core.Diagnostics.Logger;

namespace Lantedor.ScMobile.Android.Core
{
	/// <summary>
	/// Rotation and screen-size changes do not recreate the activity, so the tile and its view
	/// model survive them.
	/// </summary>
	[Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class FullScreenActivity : BaseActivity
	{
		private static readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.FullScreenActivity.State";

		private ITileLayout m_tile;

		public FullScreenViewModelWrapper ViewModel { get; private set; }

		protected override void OnCreate(global::Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.RequestFeature(WindowFeatures.ActionBarOverlay);
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
			ActionBar.Hide();

			SetContentView(Resource.Layout.fullscreen);

			// A non-empty saved string takes priority over the intent extra. If neither is
			// present, SetBindings throws ArgumentNullException and creation fails.
			string serializedStateData = null;
			if (bundle != null)
			{
				serializedStateData = bundle.GetString(StateData_Bundle_Key);
			}
			if (string.IsNullOrEmpty(serializedStateData))
			{
				serializedStateData = Intent.GetStringExtra(IntentParameterType.FullScreenEntity.ToExtraString());
			}

			SetBindings(serializedStateData);

			// Click on the layout to toggle the header visibility
			LinearLayout layout = FindViewById<LinearLayout>(Resource.Id.FullScreenLayout);
			layout.Click += OnClick;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			ViewModel.Dispose();
			ViewModel = null;
		}

		private void OnViewModelWrapperChanged(FullScreenViewModelWrapper.FullScreenTileViewModel fullScreenTileViewModel)
		{
			LinearLayout tileLayout = FindViewById<LinearLayout>(Resource.Id.FullScreenLayout);
			// Old tile views are cleared before the new one is built, and a null model leaves the
			// layout empty.
			tileLayout.RemoveAllViews();

			if (fullScreenTileViewModel != null)
			{
				m_tile = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(tileLayout.Context, fullScreenTileViewModel.TileViewModel);
				if (m_tile != null)
				{
					m_tile.SetViewModel(fullScreenTileViewModel.TileViewModel, fullScreenTileViewModel.StartStreamImmediately);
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

		void OnClick(object sender, EventArgs e)
		{
			if (m_tile != null && m_tile is ITileLayoutHeaderVisibilityCanChange)
			{
				(m_tile as ITileLayoutHeaderVisibilityCanChange).ToggleHeaderVisibility();
			}
		}

		void OnTileHeaderVisibilityChanged(object sender, TileHeaderVisibilityChangedEventArgs args)
		{
			// The status bar follows the tile header: it is shown along with the header and hidden
			// without it, which matches the hidden state set in OnCreate.
			Window.DecorView.SystemUiVisibility = args.TileHeaderVisible
				? StatusBarVisibility.Visible
				: StatusBarVisibility.Hidden;
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			// Serialize the screen data and store it in the outgoing bundle. This data will be restored when starting a new instance after destroying it.
			// Note that if the task finishes we won't have any data to serialize and the OnCreate won't have any data to restore.
			string serializedStateData = ViewModel.GetStateData();
			// The stored string is read back under the same key in OnCreate when the activity is
			// recreated.
			outState.PutString(StateData_Bundle_Key, serializedStateData);

			base.OnSaveInstanceState(outState);
		}

		protected override void OnStop()
		{
			ViewModel.Stop();
			base.OnStop();
		}

		protected override void OnStart()
		{
			// Start runs before base.OnStart, just as Stop runs before base.OnStop.
			Logger.TraceInformation("FullScreenActivity - OnStart");
			ViewModel.Start();
			base.OnStart();
		}

		private void SetBindings(string serializedStateData)
		{
			if (string.IsNullOrEmpty(serializedStateData))
			{
				throw new ArgumentNullException(nameof(serializedStateData), "Full screen activity must be launched with an entity parameter");
			}

			ViewModel = new FullScreenViewModelWrapper(this, serializedStateData);

			// The condition always returns true, so every TileViewModel change reaches
			// OnViewModelWrapperChanged.
			ViewModel.CreateDefaultBindingSet().BindAction(OnViewModelWrapperChanged, vm => vm.TileViewModel, () => true);
		}
	}
}
