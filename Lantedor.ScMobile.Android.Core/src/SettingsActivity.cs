/*
 * Settings screen with two switches, usage tracking and default live overview, backed by a
 * SettingsViewModel. OnCreate inflates the layout and then calls SetBindings, which creates the
 * view model and connects each switch both ways: a one-way binding copies the view-model value
 * into the switch, and a CheckedChange handler writes the user's choice back and saves it. Tapping
 * either surrounding row flips its switch and so goes through the same handler. OnDestroy disposes
 * the view model.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.App;
    using global::Android.Content.PM;
    using global::Android.OS;
    using global::Android.Views;
    using global::Android.Widget;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.Mobile.Core.Diagnostics;
    using System;

    /// <summary>
    /// Listing these configuration changes keeps Android from recreating the activity on rotation,
    /// screen-size or keyboard changes, so the view model and bindings survive them.
    /// </summary>
    [Activity(Label = "@string/MenuSettings", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class SettingsActivity : BaseActivity
    {
        #region Constructors

        public SettingsActivity()
            : base(Resource.Id.RootLayout)
        {
        }

        #endregion Constructors

        #region Properties

        public SettingsViewModel ViewModel { get; private set; }

        #endregion Properties

        #region Override Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Add activity to layout container already created in the derived activity.
            SetContentView(Resource.Layout.settings);

            // Must follow SetContentView, because SetBindings looks up the switches and rows in
            // the inflated layout.
            SetBindings();
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        protected override void OnDestroy()
        {
            // The property is cleared before Dispose so it never refers to a disposed view model.
            var viewModel = ViewModel;
            ViewModel = null;
            if (viewModel != null)
            {
                viewModel.Dispose();
            }

            base.OnDestroy();
        }

        protected override void OnStart()
        {
            Logger.TraceDebug("SettingsActivity - OnStart");
            base.OnStart();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the action-bar up button enabled in OnCreate; it behaves like Back.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion Override Methods

        #region Private Methods

        private void SetBindings()
        {
            ViewModel = new SettingsViewModel(this);

            IBindingSet<SettingsViewModel> bindingSet = ViewModel.CreateDefaultBindingSet();

            var switchAllowDataButton = FindViewById<Switch>(Resource.Id.SwitchUsageFeedback);
            var switchDefaultOverviewButton = FindViewById<Switch>(Resource.Id.SwitchDefaultLiveOverview);

            var switchEnabled = switchAllowDataButton.Enabled;

            var defaultOverviewSwitchEnabled = switchDefaultOverviewButton.Enabled;

            //// Because some launch screens reset this between restarts
            switchAllowDataButton.Enabled = switchEnabled;
            switchAllowDataButton.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
            {
                // Checking IsChecked of the SwitchButton casues weird toggling issues.
                // Always check the value of e.
                if (e.IsChecked != ViewModel.AllowUsageTracking)
                {
                    ViewModel.AllowUsageTracking = e.IsChecked;

                    ViewModel.SaveTrackingSettings();
                }
            };
            bindingSet.BindOneWay(switchAllowDataButton, (sw) => sw.Checked, (vm) => vm.AllowUsageTracking);

            switchDefaultOverviewButton.Enabled = defaultOverviewSwitchEnabled;
            switchDefaultOverviewButton.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
            {
                // This handler has no such guard, so every change of the switch, including one
                // made by the binding, assigns and saves the setting.
                ViewModel.DefaultLiveOverview = e.IsChecked;
                ViewModel.SaveDefaultOverviewSettings();
            };
            bindingSet.BindOneWay(switchDefaultOverviewButton, (sw) => sw.Checked, (vm) => vm.DefaultLiveOverview);

            var layoutAllowData = FindViewById<RelativeLayout>(Resource.Id.LayoutUsageFeedback);
            var enabled = layoutAllowData.Enabled;
            layoutAllowData.Enabled = enabled;
            layoutAllowData.Click += (object sender, EventArgs e) =>
            {
                // Setting Checked raises CheckedChange, so the tracking handler above does the
                // saving.
                switchAllowDataButton.Checked = !switchAllowDataButton.Checked;
            };

            var layoutDefaultOverview = FindViewById<RelativeLayout>(Resource.Id.LayoutDefaultOverview);
            var defaultOverviewLayoutEnabled = layoutDefaultOverview.Enabled;
            layoutDefaultOverview.Enabled = defaultOverviewLayoutEnabled;
            layoutDefaultOverview.Click += (object sender, EventArgs e) =>
            {
                // Same pattern: the flipped switch runs the default-overview handler.
                switchDefaultOverviewButton.Checked = !switchDefaultOverviewButton.Checked;
            };
        }

        #endregion Private Methods
    }
}
