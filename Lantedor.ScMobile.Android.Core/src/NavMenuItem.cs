using System;
using Android.Views;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Base for navigation menu entries; holds the ids the menu needs to build and dispatch an
    /// item.
    /// </summary>
    public abstract class NavMenuItem
    {
        public int IconId { get; private set; }
        public int Id { get; private set; }
        public INavigationProvider NavigationProvider { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }
        public int TextId { get; private set; }
        
        /// <summary>
        /// Filled by ResolveAllDependencies at the end of the constructor, so it is null until
        /// construction finishes.
        /// </summary>
        [Dependency]
        public ICommonViewsProvider ViewsProvider { get; set; }

        public abstract bool Enabled { get; }
        
        public abstract bool Visible { get; }

        protected NavMenuItem(INavigationProvider navProvider, int id, int textId, int iconId, ShowAsAction showAsAction)
        {
            if (navProvider == null)
            {
                throw new ArgumentNullException("navProvider");
            }

            NavigationProvider = navProvider;
            Id = id;
            TextId = textId;
            IconId = iconId;
            ShowAsAction = showAsAction;
            // Runs after all properties are set; subclass constructor bodies run after this, so
            // their own fields are not yet assigned here.
            DependencyBuilderExtensions.ResolveAllDependencies(this);
        }

        public abstract void OnExecute();
    }
}
