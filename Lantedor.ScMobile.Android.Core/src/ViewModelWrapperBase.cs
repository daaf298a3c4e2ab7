/*
 * Base binding context that requires a navigation provider and uses it to reach the UI thread.
 * GetStateData returns null unless overridden.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.OS;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using System;

    public class ViewModelWrapperBase<T> : BindingContext<T> where T : class
    {
        public INavigationProvider NavigationProvider
        {
            get;
            private set;
        }

        public ViewModelWrapperBase(INavigationProvider navigationProvider)
        {
            // A null provider is rejected here because RunOnUiThread depends on it.
            if (navigationProvider == null)
            {
                throw new ArgumentNullException("navigationProvider");
            }
            this.NavigationProvider = navigationProvider;
        }

        /// <summary>
        /// The state to save with the screen (null: nothing to save); wrappers with state override it.
        /// </summary>
        public virtual string GetStateData()
        {
            return null;
        }

        protected override void RunOnUiThread(System.Action action)
        {
            // On the main looper's thread the action runs synchronously; from any other thread it
            // is handed to the navigation provider's ExecuteOnUIThread, whose timing is up to that
            // provider.
            if (Looper.MainLooper.Thread == Java.Lang.Thread.CurrentThread())
            {
                action();
            }
            else
            {
                NavigationProvider.ExecuteOnUIThread(action);
            }
        }
    }
}
