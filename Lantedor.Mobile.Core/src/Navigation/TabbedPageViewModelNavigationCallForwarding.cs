/*
 * Forwards navigation events from a multi-page container to the view model of each child page
 * rather than to the container. Pages that are not a MultiPage<Page> are ignored, and children
 * without an IViewModel binding context are skipped. Initialization awaits all children together.
 * Navigated-to and navigated-from calls are fire-and-forget, with each failure logged, and destroy
 * is called directly on each child view model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Navigation;

internal sealed class TabbedPageViewModelNavigationCallForwarding : INavigationPageLifeCycleDelegate
{
    private readonly ILogger _logger;

    public TabbedPageViewModelNavigationCallForwarding(ILogger<TabbedPageViewModelNavigationCallForwarding> logger)
    {
        _logger = logger;
    }

    public async Task OnInitializeAsync(Page page, NavigationParameters navigationParameters)
    {
        // A plain page yields a completed task without touching its view model.
        if (page is MultiPage<Page> tabbedPage)
        {
            var tasks = new List<Task>();
            foreach (var child in tabbedPage.Children)
            {
                // Every child's InitializeAsync is started before any is awaited, so they run at
                // once. A child's failure is logged and surfaces here.
                var viewModel = GetPageViewModel(child);
                if (viewModel != null)
                {
                    tasks.Add(viewModel.InitializeAsync(navigationParameters).OnException(exc => _logger.LogError(exc, "Failed To Call InitializeAsync on {ViewModelName}", viewModel.GetType().Name)));
                }
            }

            // With no children or no view models the list is empty, and WhenAll completes at once.
            await Task.WhenAll(tasks);
        }
    }

    public void OnNavigatedFrom(Page page)
    {
        if (page is MultiPage<Page> tabbedPage)
        {
            foreach (var child in tabbedPage.Children)
            {
                var viewModel = GetPageViewModel(child);
                // This log names the child page's type, not the view model's.
                viewModel?.OnNavigatedFrom().OnException(exc => _logger.LogError(exc, "Failed To Call NavigatedFrom {ViewModelName}", child.GetType().Name)).FireAndForget();
            }
        }
    }

    public void OnNavigatedTo(Page page, NavigationParameters navigationParameters)
    {
        if (page is MultiPage<Page> tabbedPage)
        {
            foreach (var child in tabbedPage.Children)
            {
                var viewModel = GetPageViewModel(child);
                viewModel?.OnNavigatedTo(navigationParameters).OnException(exc => _logger.LogError(exc, "Failed To Call NavigatedTo on {ViewModelName}", viewModel.GetType().Name)).FireAndForget();
            }
        }
    }

    public void OnDestroy(Page page)
    {
        if (page is MultiPage<Page> tabbedPage)
        {
            foreach (var child in tabbedPage.Children)
            {
                // Destroy runs synchronously for each child, so an exception from one stops the
                // loop for the rest.
                GetPageViewModel(child)?.Destroy();
            }
        }
    }

    private Core.Mvvm.IViewModel GetPageViewModel(Page page)
    {
        return page?.BindingContext as Core.Mvvm.IViewModel;
    }
}
