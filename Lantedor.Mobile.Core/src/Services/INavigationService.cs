/*
 * Page navigation contract. It can go back, go back to the root or close all modals, or navigate
 * by name with optional parameters. The WithResult variants take
 * TaskCompletionNavigationParameters<T> and return INavigationResult<T>.
 */
using Lantedor.Mobile.Core.Navigation;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface INavigationService
    {
        bool IsNavigating { get; }

        Task<INavigationResult> GoBackAsync(bool? useModalNavigation = null, bool animated = true);

        Task<INavigationResult> GoBackToRootAsync();

        Task<INavigationResult> CloseAllModalAsync();

        Task<INavigationResult<T>> NavigateFromActivePageAsyncWithResult<T>(string name, TaskCompletionNavigationParameters<T> parameters, bool animated = true);

        /// <summary>
        /// navigationType defaults to Add, animation defaults to true, and parameters and the modal
        /// choice may be null.
        /// </summary>
        Task<INavigationResult> NavigateAsync(string name, NavigationParameters? parameters = null, bool? useModalNavigation = null, bool animated = true, NavigationType navigationType = NavigationType.Add);

        Task<INavigationResult<T>> NavigateAsyncWithResult<T>(string name, TaskCompletionNavigationParameters<T> parameters, bool animated = true);
    }
}
