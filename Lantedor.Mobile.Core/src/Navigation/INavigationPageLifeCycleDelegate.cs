using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Navigation
{
    /// <summary>
    /// Page-level counterpart to the view model hooks, taking the page being initialized, navigated
    /// or destroyed.
    /// </summary>
    public interface INavigationPageLifeCycleDelegate
    {
        Task OnInitializeAsync(Page page, NavigationParameters navigationParameters);
        void OnNavigatedFrom(Page page);
        void OnNavigatedTo(Page page, NavigationParameters navigationParameters);

        /// <summary>
        /// When the navigation page is destroyed
        /// </summary>
        /// <param name="page"></param>
        void OnDestroy(Page page);
    }
}
