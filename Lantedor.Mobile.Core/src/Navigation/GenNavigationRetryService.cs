#nullable enable

using CommunityToolkit.Diagnostics;

using System;

namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// An internal implementation of the <see cref="IGenNavigation"/> which tries to overcome a known limitation of Xamarin.Forms and Android.
/// </summary>
/// <remarks>
/// Limitation: when doing multiple navigations (<see cref="NavigableElement.Navigation.PushAsync"/>)
/// it is posible that the <see cref="NavigableElement.Navigation.NavigationStack"/> will not be updated immediatly
/// with the navigation, thus making any subsequent navigations fail with an <see cref="ArgumentException"/>
/// due to the fact that we haven't just substracted the added pages to the navigation stack.
/// </remarks>
internal sealed class GenNavigationRetryService : IGenNavigation
{
    /// <summary>
    /// At most 3 attempts of 500 ms each, so a push that never completes gives up after about 1.5
    /// s.
    /// </summary>
    private const int MaxRetryAttemptsToPushPageOnNavigationStack = 3;
    private const int TimeBeforeConsideringNavigationAFailureInMs = 500;

    private readonly IGenNavigation _internalGenNavigation;

    public string CurrentPageName => _internalGenNavigation.CurrentPageName;

    public IEnumerable<Page> NavigationStack => _internalGenNavigation.NavigationStack;

    public Page? CurrentPage => _internalGenNavigation.CurrentPage;

    public bool HasModalPage => _internalGenNavigation.HasModalPage;

    public int ModalLayerCount => _internalGenNavigation.ModalLayerCount;

    public NavigationPage? TopNavigationPage => _internalGenNavigation.TopNavigationPage;

    public GenNavigationRetryService(IGenNavigation genNavigation)
    {
        _internalGenNavigation = genNavigation;
    }

    public Task PopToRootAsync(bool animated)
    {
        return _internalGenNavigation.PopToRootAsync(animated);
    }

    public Task PushAsync(Page page, bool animated)
    {
        // Only pushes are retried. Pops, modal calls and PopToRootAsync go straight through.
        return NavigateWithRetry(() => _internalGenNavigation.PushAsync(page, animated));
    }

    public Task PopAsync(bool animated)
    {
        return _internalGenNavigation.PopAsync(animated);
    }

    public Task PushModalAsync(Page page, bool animated)
    {
        return _internalGenNavigation.PushModalAsync(page, animated);
    }

    public Task PopModalAsync(bool animated)
    {
        return _internalGenNavigation.PopModalAsync(animated);
    }

    public void InitWithRootNavigation(NavigationPage rootNavigationPage)
    {
        _internalGenNavigation.InitWithRootNavigation(rootNavigationPage);
    }

    /// <summary>
    /// Provides the retry behaviour on the navigation.
    /// </summary>
    private async Task NavigateWithRetry(Func<Task> navigationCall)
    {
        bool didNavigationFinish = false;
        int retryAttempts = 0;
        Task? navigationTask = null;
        while (!didNavigationFinish && retryAttempts < MaxRetryAttemptsToPushPageOnNavigationStack)
        {
            // An attempt issues the push again only when the previous one has ended. A previous
            // attempt that is still pending is awaited further instead.
            if (navigationTask == null || navigationTask.IsCompleted)
            {
                navigationTask = navigationCall();
            }
            Task navigationFailureTask = Task.Delay(TimeSpan.FromMilliseconds(TimeBeforeConsideringNavigationAFailureInMs));

            // see which task finishes first
            await Task.WhenAny(navigationTask, navigationFailureTask);

            // we want to evaluate on the next loop if we need to retry navigating
            didNavigationFinish = navigationTask.Status == TaskStatus.RanToCompletion;

            if (!didNavigationFinish)
            {
                retryAttempts++;
            }
        }

        if (!didNavigationFinish && navigationTask != null && navigationTask.IsFaulted)
        {
            await navigationTask;
        }

        // Throws when every attempt ran past the delay without completing.
        Guard.IsTrue(didNavigationFinish);
    }
}
