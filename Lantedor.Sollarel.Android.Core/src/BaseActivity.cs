/*
 * Provides a fragment activity base that gives derived screens navigation, options menu,
 * notification and permission handling. The constructor builds the shared menu item list and
 * resolves the views provider. OnCreate sets the logo and transition and creates the notification
 * receiver and the permission callback table, so neither exists before OnCreate. OnResume
 * registers that receiver in code and disables its manifest component, and OnPause reverses both,
 * so broadcasts go to the live activity while it is in front and to the static component
 * otherwise. OnStart wires keyboard hiding onto the root layout, and OnResume may show a new-app
 * alert, throttled through a date kept in the persistent settings.
 */
using Lantedor.Mobile.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Android.Core.Menu;
using Lantedor.Sollarel.Android.Core.Notifications;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Mobile.Core.Android.Data;
using Lantedor.Sollarel.Mobile.Core.Common;
using Exception = System.Exception;

namespace Lantedor.Sollarel.Android.Core
{
    public class BaseActivity : FragmentActivity, INavigationProvider, IBroadcastInterruptionHandler,
        ActivityCompat.IOnRequestPermissionsResultCallback
    {
        /// <summary>
        /// Layout id of the view whose tree gets keyboard-hiding touch handlers; the default
        /// constructor passes -1, and OnStart skips registration for any value not above zero.
        /// </summary>
        protected int m_rootLayoutId;

        private readonly string SollarelAppStoreURL = "market://details?id=com.lantedor.sollarel.mmxx";
        private readonly string packageNameSollarel = "com.lantedor.mobile.android.stratos";


        /// <summary>
        /// Minimum whole days between showings of the new-app alert; ShouldShowDialog needs the
        /// elapsed days to exceed it, so the alert comes back from day 8 on.
        /// </summary>
        private readonly int NbDaysIntervalShowNewAppAlert = 7;

        /// <summary>
        /// Built on the first read of DialogsBuilder, so an activity that never shows a dialog
        /// never creates one.
        /// </summary>
        private Lazy<IDialogsBuilder> m_lazyDlgBuilder;

        private NotificationsReceiver m_notificationsReceiver;
        private AlertDialog newAppDialog;

        private View m_rootLayout;

        /// <summary>
        /// Every view that RegisterViewForTouchEvents attached OnViewTouched to.
        /// </summary>
        private List<View> m_viewsRegisteredForTouchEvents = new List<View>();

        /// <summary>
        /// OnStart runs on every restart, and this flag keeps it from subscribing the same views a
        /// second time.
        /// </summary>
        private bool m_viewRegisteredForTouchEvents;


        /// <summary>
        /// Permission callbacks keyed by request code, filled by StartWritePermissionGainProcess
        /// and emptied entry by entry in OnRequestPermissionsResult; created in OnCreate, so it is
        /// null before then.
        /// </summary>
        Dictionary<int, Action<int, string[], Permission[]>> m_listDelegatesOnPermissionCallBackResult;

        public BaseActivity() : this(-1)
        {
        }

        /// <summary>
        /// The order of the Add calls below is the order the items appear in OnCreateOptionsMenu;
        /// derived classes can drop items afterwards, as the debug options screen does with log
        /// out.
        /// </summary>
        public BaseActivity(int rootLayoutId)
        {
            m_lazyDlgBuilder = new Lazy<IDialogsBuilder>(() => { return new DialogsBuilder(this); });
            m_rootLayoutId = rootLayoutId;

            MenuItems = new List<NavMenuItem>();
            MenuItems.Add(new SaveEngLogsMenuItem(this));
            MenuItems.Add(new SendEngLogsMenuItem(this));
            MenuItems.Add(new AboutMenuItem(this));
            MenuItems.Add(new NotificationsMenuItem(this));
            MenuItems.Add(new SettingsMenuItem(this));
            MenuItems.Add(new ExitTestModeMenuItem(this));
            MenuItems.Add(new LogOutMenuItem(this));

            // Register the view provider here.
            ViewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
            CurrentEntityBrowserLevel = SollarelEntityBrowserLevel.UserSites;
        }

        public Context CurrentContext => this;

        public SollarelEntityBrowserLevel CurrentEntityBrowserLevel { get; set; }

        public ISollarelEntity CurrentParentEntity { get; set; }

        public IDialogsBuilder DialogsBuilder => m_lazyDlgBuilder.Value;

        public IList<NavMenuItem> MenuItems { get; private set; }

        protected ICommonViewsProvider ViewsProvider { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The override is optional; when the white-label drawables give none, the action bar
            // keeps its default logo.
            var logo = DependencyResolver.Container.Resolve<IWhiteLabelProvider>().Drawables.BaseTitleLogoOverride;
            if (logo != null) ActionBar.SetLogo(logo);

            OverridePendingTransition(Resource.Animation.anim_in, Resource.Animation.anim_out);
            // Created here but registered only in OnResume and unregistered in OnPause.
            m_notificationsReceiver = new NotificationsReceiver(this);
            m_listDelegatesOnPermissionCallBackResult = new Dictionary<int, Action<int, string[], Permission[]>>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnPause()
        {
            // Pairs with RegisterReceiver in OnResume; the component is then re-enabled so the
            // manifest-declared receiver handles notification broadcasts while this activity is
            // not in front.
            UnregisterReceiver(m_notificationsReceiver);
            var appContext = CurrentContext.ApplicationContext;
            var ComponentName =
                new ComponentName(appContext, Java.Lang.Class.FromType(typeof(NotificationsReceiver)).Name);

            appContext.PackageManager.SetComponentEnabledSetting(
                ComponentName, ComponentEnabledState.Enabled, ComponentEnableOption.DontKillApp);

            base.OnPause();
        }

        protected void OnPrepareMenuItem(IMenu menu, NavMenuItem menuItem)
        {
            var item = menu.FindItem(menuItem.Id);
            if (item != null)
            {
                item.SetVisible(menuItem.Visible);
                item.SetEnabled(menuItem.Enabled);
                if (menuItem is CheckableNavMenuItem)
                {
                    item.SetCheckable(true);
                    item.SetChecked((menuItem as CheckableNavMenuItem).IsChecked);
                }
            }
        }

        protected override void OnResume()
        {
            // Settings are loaded fresh on each resume, so a test mode change made on another
            // screen takes effect here.
            var testMode = DependencyResolver
                .Container
                .Resolve<IPersistentStore>()
                .Load<SollarelSettings>(SollarelSettings.StoreKey)
                .TestModeEnabled;
            
            // With test mode on, the menu is not invalidated here and keeps the test item built in
            // OnCreateOptionsMenu.
            if (testMode == false)
            {
                RefreshUI();
            }

            // Registered while in front; the matching manifest component is disabled just below so
            // a broadcast is not handled twice.
            RegisterReceiver(m_notificationsReceiver, new IntentFilter("lantedor.mobile.notification"));

            var appContext = CurrentContext.ApplicationContext;
            var ComponentName =
                new ComponentName(appContext, Java.Lang.Class.FromType(typeof(NotificationsReceiver)).Name);

            appContext.PackageManager.SetComponentEnabledSetting(
                ComponentName, ComponentEnabledState.Disabled, ComponentEnableOption.DontKillApp);

            // Keeps a second alert from stacking when the activity resumes while the first is
            // still up.
            var isDialogInvisible = newAppDialog == null || !newAppDialog.IsShowing;
            // ComponentName was built from the application context, so its package name is this
            // app's own; the alert only applies when that equals packageNameSollarel.
            var shouldShowDialog = ComponentName.PackageName.Equals(packageNameSollarel) && ShouldShowDialog() &&
                                   isDialogInvisible;

            if (shouldShowDialog)
            {
                var alert = new AlertDialog.Builder(this);
                // Not cancelable, so the user must press one of the two buttons, and both record
                // the showing date.
                alert.SetCancelable(false);
                alert.SetTitle("Notification");
                alert.SetMessage("Did you know that there's a new Sollarel app?");

                alert.SetPositiveButton("View App", (senderAlert, args) =>
                {
                    UpdateLastShownDate();
                    var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(SollarelAppStoreURL));
                    this.StartActivity(intent);
                });

                alert.SetNegativeButton("Cancel", (senderAlert, args) =>
                {
                    //Canceled. Do nothing
                    UpdateLastShownDate();
                });

                newAppDialog = alert.Create();
                newAppDialog.Show();
            }

            base.OnResume();
        }

        /// <summary>
        /// Decides whether the new-app alert is due: a missing date returns true, so a first run
        /// shows it, and an unparsable date also returns true. Example: shown 8 days 2 hours ago
        /// gives Days 8, above 7, so true; 7 days 20 hours gives Days 7, so false.
        /// </summary>
        private bool ShouldShowDialog()
        {
            var store = DependencyResolver.Container.Resolve<IPersistentStore>() as PersistentStore;
            var lastShownDate = store.Load<SollarelSettings>(SollarelSettings.StoreKey).LastShownDate;

            if (lastShownDate == null)
            {
                return true;
            }

            try
            {
                var lastDate = DateTime.Parse(lastShownDate);

                // Greater than 7 to show the dialog after 7 days
                if ((DateTime.UtcNow - lastDate).Days > NbDaysIntervalShowNewAppAlert)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Return true in case of exception, to force to show dialog
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores the current UTC time as text in the current culture's format, which
        /// ShouldShowDialog reads back with DateTime.Parse and compares against UtcNow.
        /// </summary>
        private void UpdateLastShownDate()
        {
            var store = DependencyResolver.Container.Resolve<IPersistentStore>() as PersistentStore;

            SollarelSettings settings = store.Load<SollarelSettings>(SollarelSettings.StoreKey);
            settings.LastShownDate = DateTime.UtcNow.ToString();
            store.Save(SollarelSettings.StoreKey, settings);
        }


        protected override void OnStart()
        {
            base.OnStart();

            if (m_rootLayoutId > 0)
            {
                m_rootLayout = FindViewById(m_rootLayoutId);
                if (m_rootLayout != null && !m_viewRegisteredForTouchEvents)
                {
                    RegisterViewForTouchEvents(m_rootLayout);
                    m_viewRegisteredForTouchEvents = true;
                }
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// Any touch on a registered view hides the keyboard; EditText views are never registered,
        /// so touching one keeps the keyboard up.
        /// </summary>
        private void OnViewTouched(object sender, View.TouchEventArgs args)
        {
            HideSoftKeyboard();
            args.Handled = false; // Let other touch events process
        }

        public void ExecuteOnUIThread(Action action)
        {
            RunOnUiThread(action);
        }

        public SollarelEntityBrowserLevel GetCurrentEntityBrowserLevel()
        {
            return CurrentEntityBrowserLevel;
        }

        /// <summary>
        /// Empty body, so calling this on this activity does nothing.
        /// </summary>
        public void GoToHomePage(bool finishCurrentActivity)
        {}

        /// <summary>
        /// Opens the views provider's logical view page as a new task, clearing activities above
        /// it, with the notification bundle as an extra for that page to act on when it resumes;
        /// this activity then finishes.
        /// </summary>
        public virtual void HandleNotificationInterruption(Bundle notificationData)
        {
            // Retrieve the main activity type
            ICommonViewsProvider viewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
            var intent = new Intent(this, viewProvider.LogicalViewPageType);
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            intent.PutExtra(
                IntentParameterType.NotificationBundle.ToExtraString(),
                notificationData);

            // Start the the main activity and trigger a alarm (done in the On resume)
            StartActivity(intent);

            //We need to finish the interrupted activity, to make sure to clear the stack properly.
            Finish();
        }

        /// <summary>
        /// Does nothing when no view has focus; otherwise asks the input method manager to close
        /// the keyboard for the focused view's window.
        /// </summary>
        public void HideSoftKeyboard()
        {
            if (CurrentFocus != null)
            {
                var manager = (InputMethodManager) GetSystemService(Context.InputMethodService);
                manager.HideSoftInputFromWindow(
                    CurrentFocus.WindowToken,
                    0
                );
            }
        }

        public void NavigateBack()
        {
            Finish();
        }

        /// <summary>
        /// ClearTop is set only when finishing, so a plain call just stacks the new activity above
        /// this one.
        /// </summary>
        public void NavigateToActivity(Type activityType, bool finishCurrentActivity = false)
        {
            var baseViewIntent = new Intent(this, activityType);
            if (finishCurrentActivity)
            {
                baseViewIntent.SetFlags(ActivityFlags.ClearTop);
            }

            StartActivity(baseViewIntent);

            if (finishCurrentActivity)
            {
                Finish();
            }
        }

        /// <summary>
        /// Unlike the overload above, this one always sets ClearTop. parameters must not be null
        /// here, whereas StartActivityForResult swaps a null list for an empty array.
        /// </summary>
        public void NavigateToActivity(
            Type activityType, IList<IntentParameter> parameters, bool finishCurrentActivity = false)
        {
            var baseViewIntent = new Intent(this, activityType);
            baseViewIntent.SetFlags(ActivityFlags.ClearTop);

            foreach (var param in parameters)
            {
                PutExtra(baseViewIntent, param);
            }

            StartActivity(baseViewIntent);

            if (finishCurrentActivity)
            {
                Finish();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Fixed id for the test mode item, which is added ahead of the shared items.
            const int TEST_ITEM_ID = 1006;
            menu.Add(0, TEST_ITEM_ID, 0, Resource.String.MenuTestMode);

            SollarelSettings settings = DependencyResolver
                .Container
                .Resolve<IPersistentStore>()
                .Load<SollarelSettings>(SollarelSettings.StoreKey);

            IMenuItem testItem = menu.FindItem(TEST_ITEM_ID);
            // Shown in the action bar whenever visible, and visibility follows TestModeEnabled
            // from the stored settings.
            testItem.SetShowAsAction(ShowAsAction.Always);

            if (settings.TestModeEnabled)
            {
                testItem.SetVisible(true);
            }
            else
            {
                testItem.SetVisible(false);
            }

            foreach (var item in MenuItems)
            {
                // An IconId of zero or less leaves the item with its text only.
                var menuItem = menu.Add(0, item.Id, 0, item.TextId);
                menuItem.SetShowAsAction(item.ShowAsAction);

                if (item.IconId > 0)
                {
                    menuItem.SetIcon(item.IconId);
                }
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Takes the first item whose Id matches; ids with no match fall through to the base
            // handling.
            var menuItem = MenuItems.Where(i => i.Id == item.ItemId).FirstOrDefault();
            if (menuItem != null)
            {
                menuItem.OnExecute();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // Runs each time the menu is about to show, so changes to an item's Visible, Enabled
            // or IsChecked reach the menu once RefreshUI invalidates it.
            MenuItems.ForEach(menuItem => OnPrepareMenuItem(menu, menuItem));

            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Invalidating the menu makes the platform rebuild it, running OnCreateOptionsMenu and
        /// OnPrepareOptionsMenu again.
        /// </summary>
        public new void RefreshUI()
        {
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// The result code is always Ok; the string travels in the intent through
        /// SetStringActivityResult.
        /// </summary>
        public void SetActivityResult(string result)
        {
            var data = new Intent();
            data.SetStringActivityResult(result);
            this.SetResult(Result.Ok, data);
        }

        public void SetCurrentEntityBrowserLevel(SollarelEntityBrowserLevel sollarelEntityBrowserLevel)
        {
            CurrentEntityBrowserLevel = sollarelEntityBrowserLevel;
        }

        /// <summary>
        /// Throws on a null activity type and treats a null parameter list as empty; the request
        /// code enum is cast to int, and that value comes back in OnActivityResult.
        /// </summary>
        public void StartActivityForResult(
            Type activityType, IEnumerable<IntentParameter> parameters, ContextualActivityRequestCode requestCode)
        {
            if (activityType == null)
            {
                throw new ArgumentNullException(nameof(activityType));
            }

            if (parameters == null)
            {
                parameters = new IntentParameter[] { };
            }

            var intent = new Intent(CurrentContext, activityType);
            // As in NavigateToActivity, a parameter with an empty Value sends its Data instead.
            parameters.ForEach(p => PutExtra(intent, p));
            StartActivityForResult(intent, (int) requestCode);
        }

        /// <summary>
        /// Puts a parameter's Value as the intent extra, or its Data when the Value is empty.
        /// </summary>
        internal static void PutExtra(Intent intent, IntentParameter parameter)
        {
            if (string.IsNullOrEmpty(parameter.Value))
            {
                intent.PutExtra(parameter.Type.ToExtraString(), parameter.Data);
            }
            else
            {
                intent.PutExtra(parameter.Type.ToExtraString(), parameter.Value);
            }
        }

        public void TurnOffNotificationHandler()
        {
            m_notificationsReceiver?.TurnOffNotificationHandler();
        }

        /// <summary>
        /// requestCode must have been registered by StartWritePermissionGainProcess, or the indexer
        /// throws KeyNotFoundException. The entry is removed before invoking, so each callback runs
        /// at most once and its code can be reused.
        /// </summary>
        public override void OnRequestPermissionsResult(
            int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            var callback = m_listDelegatesOnPermissionCallBackResult[requestCode];
            m_listDelegatesOnPermissionCallBackResult[requestCode] = null;
            m_listDelegatesOnPermissionCallBackResult.Remove(requestCode);
            if (callback == null)
            {
                return;
            }

            callback.Invoke(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Must be called after OnCreate, which creates the callback table, and with a request code
        /// not already pending, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void StartWritePermissionGainProcess(
            Action<int, string[], Permission[]> callBack, int requestCode)
        {
            m_listDelegatesOnPermissionCallBackResult.Add(requestCode, callBack);
            string[] MyPermissions = { global::Android.Manifest.Permission.WriteExternalStorage };

            ActivityCompat.RequestPermissions(
                this,
                MyPermissions,
                requestCode
            );
        }

        /// <summary>
        /// Walks the view tree depth first, subscribing every view except EditText and recursing
        /// into each ViewGroup's children.
        /// </summary>
        private void RegisterViewForTouchEvents(View view)
        {
            if (!(view is EditText))
            {
                view.Touch += OnViewTouched;
                m_viewsRegisteredForTouchEvents.Add(view);
            }

            if (view is ViewGroup viewGroup)
            {
                for (var i = 0; i < viewGroup.ChildCount; i++)
                {
                    var childView = viewGroup.GetChildAt(i);

                    RegisterViewForTouchEvents(childView);
                }
            }
        }
    }
}
