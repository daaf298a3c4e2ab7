/*
 * Fans page lifecycle events out to the INavigationPageLifeCycleDelegate items gathered by its
 * AggregatedService base, so callers can treat the whole set as one delegate. Destroy,
 * navigated-from and navigated-to are passed to the items in turn with ForEach. Initialization
 * instead returns a single Task built from the items through AwaitOrCancelAsync.
 */
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Services;

using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Navigation;

internal sealed class NavigationPageLifeCycleService : AggregatedService<INavigationPageLifeCycleDelegate>, INavigationPageLifeCycleService, INavigationPageLifeCycleDelegate
{
    public NavigationPageLifeCycleService(IServiceLocator serviceLocator) : base(null, serviceLocator)
    {
    }

    public void OnDestroy(Page page)
    {
        AggregatedServiceItems.ForEach(service => service.OnDestroy(page));
    }

    public Task OnInitializeAsync(Page page, NavigationParameters navigationParameters)
    {
        return AggregatedServiceItems.AwaitOrCancelAsync(service => service.OnInitializeAsync(page, navigationParameters));
    }

    public void OnNavigatedFrom(Page page)
    {
        AggregatedServiceItems.ForEach(service => service.OnNavigatedFrom(page));
    }

    public void OnNavigatedTo(Page page, NavigationParameters navigationParameters)
    {
        AggregatedServiceItems.ForEach(service => service.OnNavigatedTo(page, navigationParameters));
    }
}
