using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.ScMobile.Android.Core.Activities
{
    /// <summary>
    /// This class is common to all ScMobile dialogs (that is, an activity with a Android.Resource.Style.ThemeDialog theme).
    /// </summary>
    public abstract partial class BaseDialog : Activity, INavigationProvider  
    {
        #region Members

        protected bool m_disposed;

        #endregion

        #region Construction 

        /// <summary>
        /// Android creates activities itself, so the container must hold an ICommonViewsProvider
        /// before any dialog is started.
        /// </summary>
        public BaseDialog()
        {
            // Resolve any dependency of this object

            ViewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the provider for the common set of views used by ScMobile.
        /// </summary>
        protected ICommonViewsProvider ViewsProvider { get; set; }

        #endregion

        #region Override

        /// <summary>
        /// The flag is set only after the base disposal has run, so it also reads true once
        /// disposal has failed partway.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            m_disposed = true;
        }

        /// <summary>
        /// Subclasses must call base.OnCreate before SetContentView, because Android only accepts a
        /// window feature request before any content has been added.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Hide the title bar, since the theme already defines an appropriate title
            RequestWindowFeature(WindowFeatures.NoTitle);
        }

        #endregion

        #region INavigationProvider Members

        /// <summary>
        /// This class turn back to the parent activity.
        /// Do not use, the dialog should call from the parent activity using 'For result". <see cref="StartActivityForResult"/>
        /// </summary>
        public void NavigateBack()
        {
			Finish();
        }

        #endregion

        #region INavigationProvider Members

        /// <summary>
        /// The result always goes back as Result.Ok. The caller only receives it once the dialog
        /// finishes.
        /// </summary>
        public void SetActivityResult(string result)
        {
            var intent = new Intent();

            // Set the result of this activity, it should be OK.
            intent.SetStringActivityResult(result);
            this.SetResult(Result.Ok, intent);
        }

        /// <summary>
        /// The dialog itself is the context, so it is only valid while the activity is alive.
        /// </summary>
        public Context CurrentContext
        {
            get { return this; }
        }

        /// <summary>
        /// Exeutes the action on the UI thread
        /// </summary>
        /// <param name="action">The callback to execute on the UI thread</param>
        public void ExecuteOnUIThread(Action action)
        {
            MainThreadHelper.Post(action);
        }

        #endregion

        public void HideSoftKeyboard()
        {
            // With no focused view there is no window token to pass, so the keyboard is left as it
            // is.
            if (CurrentFocus != null)
            {
                var service = (InputMethodManager)GetSystemService(InputMethodService);
                service.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
        }
    }
}
