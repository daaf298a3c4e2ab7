/*
 * Shows two settings switches, usage tracking and default live overview, whose checked state is
 * bound one way from a view model that this activity creates in OnCreate and disposes in
 * OnDestroy. A switch change copies the new value into the view model and calls the matching save
 * method. A tap on the surrounding row flips the switch, which sends it through that same path.
 * The action bar's home button acts as back.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.IoC;
using Android.Widget;
using  System.Linq.Expressions;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Because orientation and screen size changes are declared as handled, rotation does not
    /// recreate the activity, so the view model and bindings from OnCreate stay in place.
    /// </summary>
    [Activity(Label = "@string/MenuSettings", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported = false)]
    public class SettingsActivity : BaseActivity
    {
        public SettingsViewModel ViewModel { get; private set; }

        public SettingsActivity()
            : base(Resource.Id.RootLayout)
        {

        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.settings);

            // Bindings are set after SetContentView because SetBindings looks up the switches and
            // rows by id in the inflated layout.
            SetBindings();

            // The up arrow is shown while the home icon is hidden; OnOptionsItemSelected turns a
            // tap on it into a back press.
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetDisplayShowHomeEnabled(false);
        }

        protected override void OnDestroy()
        {
            // The property is cleared before disposal, so no binding or handler reaches a view
            // model that is being disposed.
            var viewModel = ViewModel;
            ViewModel = null;
            viewModel?.Dispose();
            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The home id is the one the action bar reports for the up arrow; returning true marks
            // the selection as consumed, and other items fall through to the base class.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void SetBindings()
        {
            // The handlers below read the ViewModel property each time they run, so they use
            // whichever instance it holds at that moment.
            ViewModel = new SettingsViewModel(this);
            var bindingSet = ViewModel.CreateDefaultBindingSet();

           
            var switchAllowDataButton = FindViewById<Switch>(Resource.Id.SwitchUsageFeedback);
            var allowDataButtonEnabled = switchAllowDataButton.Enabled;

            var switchDefaultOverviewButton = FindViewById<Switch>(Resource.Id.SwitchDefaultLiveOverview);
            var defaultOverviewButtonEnabled = switchDefaultOverviewButton.Enabled;

            switchAllowDataButton.Enabled = allowDataButtonEnabled;
            // Saves only on a real change. This also keeps the one-way binding's write to Checked
            // from saving the same value again.
            switchAllowDataButton.CheckedChange += (sender, e) =>
            {
                if (e.IsChecked != ViewModel.AllowUsageTracking)
                {
                    ViewModel.AllowUsageTracking = e.IsChecked;
                    ViewModel.SaveTrackingSettings();
                }
            };
            bindingSet.BindOneWay(switchAllowDataButton, (Switch sw) => sw.Checked, (SettingsViewModel vm) => vm.AllowUsageTracking);

            switchDefaultOverviewButton.Enabled = defaultOverviewButtonEnabled;
            switchDefaultOverviewButton.CheckedChange += (sender, e) =>
            {
                if (e.IsChecked != ViewModel.DefaultLiveOverview)
                {
                    ViewModel.DefaultLiveOverview = e.IsChecked;
                    ViewModel.SaveDefaultOverviewSettings();
                }
            };
            // The binding pushes the view model's value into Checked, which fires CheckedChange;
            // the equality check in the handler stops that write from saving again.
            bindingSet.BindOneWay(switchDefaultOverviewButton, (Switch sw) => sw.Checked, (SettingsViewModel vm) => vm.DefaultLiveOverview);

            View layoutAllowUsageTracking = FindViewById<RelativeLayout>(Resource.Id.LayoutUsageFeedback);
            var layoutAllowUsageTrackingEnabled = layoutAllowUsageTracking.Enabled;
            layoutAllowUsageTracking.Enabled = layoutAllowUsageTrackingEnabled;
            // A tap anywhere on the row toggles the switch, which then runs the save handler
            // above.
            layoutAllowUsageTracking.Click += (sender, e) =>
            {
                switchAllowDataButton.Checked = !switchAllowDataButton.Checked;
            };

            View layoutDefaultLiveOverview = FindViewById<RelativeLayout>(Resource.Id.LayoutDefaultOverview);
            var layoutDefaultLiveOverviewEnabled = layoutDefaultLiveOverview.Enabled;
            layoutDefaultLiveOverview.Enabled = layoutDefaultLiveOverviewEnabled;
            // A tap on the row toggles the switch in the same way, and the switch's handler does
            // the saving.
            layoutDefaultLiveOverview.Click += (sender, e) =>
            {
                switchDefaultOverviewButton.Checked = !switchDefaultOverviewButton.Checked;
            };
        }
    }
}
