using System;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Handles drawer items.
    /// </summary>
    public class NavDrawerItem
    {
        /// <summary>
        /// Gets the counter value.
        /// </summary>
        /// <value>The Counter value.</value>
        public int Count { get; private set; }
        /// <summary>
        /// Gets a value indicating whether item has a counter and visible to view.
        /// </summary>
        /// <value>Visibility of the counter attribute.</value>
        public bool CounterVisible { get { return Count >= 0; } }
        /// <summary>
        /// Gets the icon id value.
        /// </summary>
        /// <value>Id of the icon in the symbol files.</value>
        public int Icon { get; private set; }
        /// <summary>
        /// Gets the fragment type to navigate to.
        /// </summary>
        /// <value>Represent a widget.</value>
        public Type PageType { get; private set; }
        /// <summary>
        /// Gets the title to be show for the item.
        /// </summary>
        /// <value>Title of the item is shown in the drawer.</value>
        public string Title { get; private set; }

        /// <summary>
        /// Initializes a new view <see cref="NavDrawerItem"/>.
        /// </summary>
        /// <param name="fragmentType">Fragment type.</param>
        /// <param name="title">Title of the item.</param>
        /// <param name="icon">Symbol within the symbols' list.</param>
        /// <param name="count">Optional counter, by default set it to -1 means invisible.</param>
        public NavDrawerItem(Type fragmentType, string title, int icon, int count = -1)
        {
            // A null type, a null or empty title, or a type that is not a NavigationFragment is
            // rejected. An empty title also throws ArgumentNullException. The icon is not checked.
            if (fragmentType == null)
            {
                throw new ArgumentNullException(nameof(fragmentType));
            }

            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException(nameof(title));
            }

            if (!(typeof(NavigationFragment).IsAssignableFrom(fragmentType)))
            {
                throw new ArgumentException("Invalid Fragment Type");
            }

            PageType = fragmentType;
            Title = title;
            Icon = icon;
            // Any negative count hides the counter, and the default -1 is one of them. Zero is
            // still shown.
            Count = count;
        }

        /// <summary>
        /// Selecting another page type is accepted. Selecting the current page is ignored, except
        /// for LogicalViewFragment, which is asked to refresh itself instead.
        /// </summary>
        public NavDrawerItemSelection AcceptSelection(Type fragmentType)
        {
            if (PageType != fragmentType)
            {
                return NavDrawerItemSelection.AcceptSelection;
            }

            if (fragmentType == typeof(LogicalViewFragment))
            {
                return NavDrawerItemSelection.SelfUpdateSelection;
            }

            return NavDrawerItemSelection.IgnoreSelection;
        }
    }
}
