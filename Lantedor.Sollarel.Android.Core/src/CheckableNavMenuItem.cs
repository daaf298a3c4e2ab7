/*
 * A base for navigation menu entries that hold a checked state. Executing an entry flips
 * IsChecked, so a subclass that overrides OnExecute must call the base to keep the toggle.
 */
using Android.Views;

namespace Lantedor.Sollarel.Android.Core
{
    public abstract class CheckableNavMenuItem : NavMenuItem
    {
        #region Properties

        /// <summary>
        /// Starts false, the bool default.
        /// </summary>
        public bool IsChecked { get; set; }

        #endregion Properties
        #region Constructors
        
        protected CheckableNavMenuItem( INavigationProvider navProvider, int id, int textId, int iconId, ShowAsAction showAsAction )
            : base( navProvider, id, textId, iconId, showAsAction )
        {

        }

        #endregion Constructors
        #region Methods

        public override void OnExecute()
        {
            IsChecked = !IsChecked;
        }

        #endregion
    }
}
