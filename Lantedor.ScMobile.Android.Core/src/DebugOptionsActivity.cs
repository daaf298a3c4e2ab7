/*
 * Shows the debug options screen: OnCreate inflates the layout, then SetBindings creates a
 * DebugOptionsViewModelWrapper, binds its commands to the buttons and ties two of its flags to
 * switches. Each switch is bound one way from the view model and written back through its
 * CheckedChange handler, so together they work as a two-way binding. OnDestroy releases the view
 * model.
 */
using System.Linq.Expressions;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Lantedor.Mobile.Core.Android.Mvvm;
using Android.App;
using Android.Widget;

namespace Lantedor.ScMobile.Android.Core
{
	[Activity(Label = "@string/LabelDebugOptionsPageTitle")]
	public class DebugOptionsActivity : BaseActivity
	{
		public DebugOptionsViewModelWrapper ViewModel { get; private set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.debugmodeoptions);
			SetBindings();
		}

		protected override void OnDestroy()
		{
			var viewModel = ViewModel;

			// Clearing the property before Dispose means the switch handlers, which read ViewModel
			// each time they run, skip writing to a view model that is being disposed or already
			// has been.
			ViewModel = null;

			viewModel?.Dispose();

			base.OnDestroy();
		}

		protected override void OnStart()
		{
			Lantedor.Mobile.Core.Diagnostics.Logger.TraceDebug("DebugOptionsActivity - OnStart");
			base.OnStart();
		}

		private void SetBindings()
		{
			//init viewmodel and bind to controls
			ViewModel = new DebugOptionsViewModelWrapper(this);

			IBindingSet<DebugOptionsViewModelWrapper> bindingSet = ViewModel.CreateDefaultBindingSet();

			var saveEngButton = FindViewById<Button>(Resource.Id.SaveEngLogsButton);
			bindingSet.BindClickCommand(saveEngButton, vm => vm.SaveEngLogsCommand);

			var emailEngButton = FindViewById<Button>(Resource.Id.EmailEngLogsButton);
			bindingSet.BindClickCommand(emailEngButton, vm => vm.EmailEngLogsCommand);

			var clearDevButton = FindViewById<Button>(Resource.Id.ClearDevButton);
			bindingSet.BindClickCommand(clearDevButton, vm => vm.ClearDevModeCommand);

			var switchShowResolution = FindViewById<Switch>(Resource.Id.SwitchShowFrameResolution);
			bindingSet.BindOneWay(switchShowResolution, s => s.Checked, vm => vm.ShowResolutionOnTiles);
			// The one-way binding only copies the view model value into the switch, so this
			// handler carries the user's toggles back into the view model.
			switchShowResolution.CheckedChange += (sender, args) =>
			{
				var viewModel = ViewModel;
				if (viewModel != null)
				{
					viewModel.ShowResolutionOnTiles = args.IsChecked;
				}
			};

			var switchAllowScreenCapture = FindViewById<Switch>(Resource.Id.SwitchAllowScreenCapture);
			bindingSet.BindOneWay(switchAllowScreenCapture, s => s.Checked, vm => vm.AllowScreenCapture);
			switchAllowScreenCapture.CheckedChange += (sender, args) =>
			{
				var viewModel = ViewModel;
				if (viewModel != null)
				{
					viewModel.AllowScreenCapture = args.IsChecked;
				}
			};

			var crashButton = FindViewById<Button>(Resource.Id.DoTheCrashThing);
			bindingSet.BindClickCommand(crashButton, vm => vm.CrashCommand);
			
			// The crash button is made visible whatever visibility the layout gives it.
			crashButton.Visibility = global::Android.Views.ViewStates.Visible;
		}

	}
}
