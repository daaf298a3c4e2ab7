/*
 * Gives title-less dialog-style activities the navigation interface, with only a few of its
 * members working. CurrentContext, ExecuteOnUIThread, HideSoftKeyboard and NavigateBack behave as
 * in BaseActivity. The remaining navigation members here, such as RefreshUI, the
 * NavigateToActivity overloads and the entity properties, throw NotSupportedException, so code
 * holding an INavigationProvider must not call them on a dialog. IsPackageNameSollarel lets
 * derived dialogs compare the running package with the package name BaseActivity uses for its
 * new-app alert.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Android.Core.Menu;
using Lantedor.Sollarel.Android.Core.Notifications;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Common;
using System;
using System.Collections.Generic;

namespace Lantedor.Sollarel.Android.Core
{
    public abstract class BaseDialog : Activity, INavigationProvider
    {
        /// <summary>
        /// Set once base disposal has run; derived classes can read it to skip work on a disposed
        /// instance.
        /// </summary>
        protected bool m_disposed = false;
        private readonly string packageNameSollarel = "com.lantedor.mobile.android.stratos";

        /// <summary>
        /// Resolved at construction, before OnCreate, so ViewsProvider can be used in any lifecycle
        /// method.
        /// </summary>
        public BaseDialog() 
        {
            // Register the view provider here.
            ViewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
        }

        public Context CurrentContext => this;

        public SollarelEntityBrowserLevel CurrentEntityBrowserLevel
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException(); 
        }

        public ISollarelEntity CurrentParentEntity
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public IDialogsBuilder DialogsBuilder
        {
            get => throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a ComponentName from the application context, whose package is the running app's,
        /// and compares it exactly with packageNameSollarel; the lookup is redone on every read.
        /// </summary>
        public bool IsPackageNameSollarel
        {
            get
            {
                var appContext = (CurrentContext).ApplicationContext;
                var ComponentName = new ComponentName(appContext, Java.Lang.Class.FromType(typeof(NotificationsReceiver)).Name);

                return ComponentName.PackageName.Equals(packageNameSollarel);
            }
        }

        protected ICommonViewsProvider ViewsProvider { get; set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            m_disposed = true;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before any content is added to the window, so derived classes should set
            // their content view after calling this base OnCreate.
            RequestWindowFeature(WindowFeatures.NoTitle);
        }

        public void ExecuteOnUIThread(Action action)
        {
            RunOnUiThread(action);
        }

        public void GoToHomePage(bool finishCurrentActivity)
        {
            throw new NotSupportedException();
        }

        public void HideSoftKeyboard()
        {
            if (CurrentFocus != null)
            {
                var manager = (InputMethodManager)GetSystemService(Context.InputMethodService);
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

        public void NavigateToActivity(Type activityType, bool finishCurrentActivity)
        {
            throw new NotSupportedException();
        }

        public void NavigateToActivity(
            Type activityType,
            IList<IntentParameter> parameters,
            bool finishCurrentActivity = false)
        {
            throw new NotSupportedException();
        }

        public void RefreshUI()
        {
            throw new NotSupportedException();
        }

        public void SetActivityResult(string result)
        {
            throw new NotSupportedException();
        }

        public void StartActivityForResult(
            Type activityType,
            IEnumerable<IntentParameter> parameters,
            ContextualActivityRequestCode requestCode)
        {
            throw new NotSupportedException();
        }
    }
}
