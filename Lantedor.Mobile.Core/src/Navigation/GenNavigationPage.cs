using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Mvvm;
using Lantedor.Mobile.Core.Services;

using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Navigation
{
    /// <summary>
    /// Used to overload the methods OnBackButtonPressed.
    /// </summary>
    public class GenNavigationPage : NavigationPage
    {
        /// <summary>
        /// Gets/sets the task we are waiting for at the end of the navigation.
        /// </summary>
        private Task? _navigationTask;

        /// <summary>
        /// Gets/sets the navigation service.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Initializes a new class <see cref="GenNavigationPage"/>.
        /// </summary>
        /// <param name="navigationService">The <see cref="INavigationService"/> to use.</param>
        /// <param name="root">The root <see cref="Page"/> of the <see cref="GenNavigationPage"/>.</param>
        public GenNavigationPage(INavigationService navigationService, Page root)
            : base(root)
        {
            _navigationService = navigationService;
        }

        /// <inheritdoc />
        protected override bool OnBackButtonPressed()
        {
            // A view model that handles the back press itself returns true, and nothing is
            // navigated here.
            if (IsViewModelBlockingNavigation())
            {
                return true;
            }

            CallNavigationService();
            // Always reports the press as handled, so the platform never pops the page itself.
            // Going back only happens through the navigation service.
            return true;
        }

        /// <summary>
        /// Tests if the Current Page blocks the navigation.
        /// </summary>
        /// <returns>True, if it blocks the navigation, else False.</returns>
        protected bool IsViewModelBlockingNavigation()
        {
            return this.TopCurrentPage()?.BindingContext is ViewModelBase vm
                && vm.OnAndroidBackButtonPressed();
        }

        /// <summary>
        /// Checks if a navigation task is being awaited, and calls the <see cref="INavigationService.GoBackAsync"/> if not.
        /// </summary>
        protected void CallNavigationService()
        {
            // If we're still awaiting for the last navigation task to finish, we'll not allow the user to navigate back again
            if (_navigationTask != null
                && !_navigationTask.IsCompleted)
            {
                return;
            }

            // The task is kept only to gate later presses and is not awaited here.
            _navigationTask = _navigationService.GoBackAsync();
        }
    }
}
