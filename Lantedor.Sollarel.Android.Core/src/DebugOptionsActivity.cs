/*
 * Shows debug options bound to a view model and displays the push notification registration token.
 * OnCreate sets the layout and binds the controls. When Play Services are available, it also
 * queues NotificationRegistrationService work that carries a RegistrationResultReceiver, and the
 * service's result comes back through that receiver to onReceiveResult, which writes the token
 * into the text box. The push setup switch saves its setting through the view model and queues
 * registration again. OnDestroy clears the view model before disposing it, so the switch handlers,
 * which check for null, stop touching it.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Lantedor.Sollarel.Android.Core.Notifications;
using Lantedor.Mobile.Core.Android.Data;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Activity showing the debug options.
    /// </summary>
    [Activity(Label = "@string/LabelDebugOptionsPageTitle", Exported = false)]
    public class DebugOptionsActivity : BaseActivity, IRegistrationReceiver
    {
        /// <summary>
        /// Created in OnCreate with a Handler bound to the thread running OnCreate, so results are
        /// delivered there and onReceiveResult can update the view directly.
        /// </summary>
        RegistrationResultReceiver m_resultReceiver;

        /// <summary>
        /// Passing DebugRootLayout turns on keyboard hiding on touch for this screen's layout in
        /// BaseActivity.OnStart.
        /// </summary>
        public DebugOptionsActivity()
            : base(Resource.Id.DebugRootLayout)
        {
            //Remove the log out menu item
            var logOutMenuItem = MenuItems.Where(m => m.Id == (int)NavMenu.LogOut).FirstOrDefault();
            if (logOutMenuItem != null)
                MenuItems.Remove(logOutMenuItem);
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public DebugOptionsViewModelWrapper ViewModel { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The layout must be set before SetBindings, which looks up its views by id.
            this.SetContentView(Resource.Layout.debugmodeoptions);

            SetBindings();


            m_resultReceiver = new RegistrationResultReceiver(new Handler());

            m_resultReceiver.setReceiver(this);

            if (NotificationsHelper.IsPlayServicesAvailable(this))
            {
                Intent msgIntent = new Intent(this, typeof(NotificationRegistrationService));
                msgIntent.PutExtra(NotificationsHelper.IntentResultDebugModeReceiverKey, m_resultReceiver);

                NotificationRegistrationService.EnqueueWork(this, msgIntent);
            }
        }

        protected override void OnDestroy()
        {
            // ViewModel is cleared before Dispose, so a late switch event sees null and returns
            // instead of using a disposed model.
            var deadViewModel = ViewModel;
            ViewModel = null;
            deadViewModel?.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Shows the token received from the notification registration.
        /// </summary>
        public void onReceiveResult(int resultCode, Bundle resultData)
        {
            // A missing "result" entry gives null, which leaves the text box empty.
            String token = resultData.GetString("result");
            var tokenTextbox = FindViewById<TextView>(Resource.Id.TokenTextbox);
            tokenTextbox.Text = token;

        }

        /// <summary>
        /// Setups the data bindings.
        /// </summary>
        void SetBindings()
        {
            ViewModel = new DebugOptionsViewModelWrapper(this);
            var bindings = ViewModel.CreateDefaultBindingSet();

            var locatorAddressText = FindViewById<EditText>(Resource.Id.LocatorAddressText);
            bindings.BindTextField(locatorAddressText, vm => vm.LocatorUri);

            var clearDevButton = FindViewById<Button>(Resource.Id.ClearDevButton);
            bindings.BindClickCommand(clearDevButton, vm => vm.ClearDevModeCommand);

            var resetToDefaultButton = FindViewById<Button>(Resource.Id.ResetToDefaultButton);
            bindings.BindClickCommand(resetToDefaultButton, vm => vm.ResetToDefaultCommand);

            var saveLocatorUriButton = FindViewById<Button>(Resource.Id.SaveLocatorUriButton);
            bindings.BindClickCommand(saveLocatorUriButton, vm => vm.SavePortalUriCommand);
                        
            var showResolutionOnTilesSwitch = FindViewById<Switch>(Resource.Id.SwitchShowFrameResolution);

            // The switch follows ShowResolutionOnTiles one way; the CheckedChange handler below
            // carries user changes back to the view model.
            bindings.BindOneWay(showResolutionOnTilesSwitch, s => s.Checked, vm => vm.ShowResolutionOnTiles);
            showResolutionOnTilesSwitch.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) =>
            {
                var vm = ViewModel;
                if (vm != null)
                    vm.ShowResolutionOnTiles = args.IsChecked;
            };

            var crashButton = FindViewById<Button>(Resource.Id.DoTheCrashThing);
            bindings.BindClickCommand(crashButton, vm => vm.CrashCommand);

            crashButton.Visibility = global::Android.Views.ViewStates.Visible;

            var switchPushNotificationsProd = FindViewById<Switch>(Resource.Id.SwitchProdDevSetup);

            var pushNotificationsProdEnabled = switchPushNotificationsProd.Enabled;
            switchPushNotificationsProd.Enabled = pushNotificationsProdEnabled;

            switchPushNotificationsProd.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
            {
                if (ViewModel == null)
                    return;

                // Only a real difference is written and saved, so setting the switch to the view
                // model's current value causes no second save; registration is queued either way.
                if(e.IsChecked != ViewModel.UseDevSetupForNotifications)
                {
                    ViewModel.UseDevSetupForNotifications = e.IsChecked;
                    ViewModel.SaveDevUseNotificationSetting();
                }

                if (NotificationsHelper.IsPlayServicesAvailable(this))
                {
                    Intent intent = new Intent(this, typeof(NotificationRegistrationService));
                    intent.PutExtra("receiver", m_resultReceiver);

                    NotificationRegistrationService.EnqueueWork(this, intent);
                }
            };

            bindings.BindOneWay(switchPushNotificationsProd, sw => sw.Checked, vm => vm.UseDevSetupForNotifications);
        }
    }


    /// <summary>
    /// Passes results from the registration service to whatever IRegistrationReceiver was set; any
    /// result that arrives while no receiver is set is dropped.
    /// </summary>
    public class RegistrationResultReceiver : ResultReceiver
    {
        private IRegistrationReceiver m_receiver;
        public RegistrationResultReceiver(Handler handler)
            : base(handler)
        { }
        protected override void OnReceiveResult(int resultCode, Bundle resultData)
        {
            if (m_receiver != null)
                m_receiver.onReceiveResult(resultCode, resultData);
        }
        public void setReceiver(IRegistrationReceiver receiver)
        { m_receiver = receiver; }
    }
}
