/*
 * Contract over page navigation that takes a root NavigationPage. It exposes the current page, the
 * stack and the modal layer count. Its push and pop methods, each with an animation flag, work on
 * regular pages and on modal pages.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Navigation
{
    public interface IGenNavigation
    {
        string CurrentPageName { get; }
        IEnumerable<Page> NavigationStack { get; }
        Page CurrentPage { get; }

        bool HasModalPage { get; }

        int ModalLayerCount { get; }

        NavigationPage TopNavigationPage { get; }

        Task PopToRootAsync(bool animated);

        Task PushAsync(Page page, bool animated);

        Task PopAsync(bool animated);

        Task PushModalAsync(Page page, bool animated);

        Task PopModalAsync(bool animated);

        void InitWithRootNavigation(NavigationPage rootNavigationPage);
    }
}
