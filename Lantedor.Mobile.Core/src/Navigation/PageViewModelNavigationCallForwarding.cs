/*
 * Forwards page navigation events to the page's view model, found as its binding context when that
 * implements IViewModel. Initialization returns the view model's task to the caller. Navigated-to
 * and navigated-from calls are fire-and-forget, with failures logged. Pages without such a view
 * model are skipped.
 */
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Navigation;

public sealed class PageViewModelNavigationCallForwarding : INavigationPageLifeCycleDelegate
{
    private readonly ILogger _logger;

    public PageViewModelNavigationCallForwarding(ILogger<PageViewModelNavigationCallForwarding> logger)
    {
        _logger = logger;
    }

    public Task OnInitializeAsync(Page page, NavigationParameters navigationParameters)
    {
        // A completed task is returned when there is no view model, so callers can always await
        // the result.
        return GetPageViewModel(page)?.InitializeAsync(navigationParameters) ?? Task.CompletedTask;
    }

    public void OnNavigatedFrom(Page page)
    {
        var viewModel = GetPageViewModel(page);
        viewModel?.OnNavigatedFrom().OnException(exc => _logger.LogError(exc, "Failed To Call NavigatedFrom {ViewModelName}", viewModel.GetType().Name)).FireAndForget();
    }

    public void OnNavigatedTo(Page page, NavigationParameters navigationParameters)
    {
        var viewModel = GetPageViewModel(page);
        viewModel?.OnNavigatedTo(navigationParameters).OnException(exc => _logger.LogError(exc, "Failed To Call NavigatedTo on {ViewModelName}", viewModel.GetType().Name)).FireAndForget();
    }

    public void OnDestroy(Page page)
    {
    }

    private Core.Mvvm.IViewModel GetPageViewModel(Page page)
    {
        return page?.BindingContext as Core.Mvvm.IViewModel;
    }
}
