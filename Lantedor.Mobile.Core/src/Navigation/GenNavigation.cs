using System;

using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// An internal singleton to which the <see cref="IGenNavigation"/> logic takes place.
/// </summary>
internal sealed class GenNavigation : IGenNavigation
{
    private NavigationPage? _rootNavigationPage;

    public string CurrentPageName => CurrentPage?.GetType().Name ?? string.Empty;

    public IEnumerable<Page> NavigationStack
    {
        get
        {
            // While a modal is shown, the reported stack is the one inside the topmost modal. A
            // modal that is not a NavigationPage is reported as a one-page stack.
            var topModal = _rootNavigationPage?.Navigation.ModalStack.LastOrDefault();

            if (topModal != null)
            {
                return (topModal as NavigationPage)?.Navigation.NavigationStack!
                       ?? new List<Page>() { topModal };
            }
            else
            {
                return _rootNavigationPage?.Navigation.NavigationStack
                       ?? Enumerable.Empty<Page>();
            }
        }
    }

    public Page? CurrentPage => _rootNavigationPage?.TopCurrentPage();

    public bool HasModalPage => ModalLayerCount > 0;

    public int ModalLayerCount => _rootNavigationPage?.Navigation.ModalStack.Count ?? 0;

    public void InitWithRootNavigation(NavigationPage rootNavigationPage)
    {
        // The root can be set only once. A second call throws instead of replacing it.
        if (_rootNavigationPage is not null)
        {
            throw new InvalidOperationException("Already initialized with a Root Navigation Page");
        }

        _rootNavigationPage = rootNavigationPage;
    }

    public async Task PopToRootAsync(bool animated)
    {
        // Modals are popped from the top one at a time before the root pops, so the root's own
        // stack is what ends up being reset.
        while (ModalLayerCount > 0)
        {
            await PopModalAsync(animated);
        }
        // No modal remains after the loop, so this is the root navigation page. It is null, and
        // this fails, if InitWithRootNavigation was never called.
        await TopNavigationPage!.PopToRootAsync(animated);
    }

    public Task PushAsync(Page page, bool animated)
    {
        // if the topNavigationPage is null, it is because either the app hasn't been initialized
        // or the user hasn't determined the TopNavigationPage during app initialization
        return TopNavigationPage!.PushAsync(page, animated);
    }

    public Task PopAsync(bool animated)
    {
        // if the topNavigationPage is null, it is because either the app hasn't been initialized
        // or the user hasn't determined the TopNavigationPage during app initialization
        return TopNavigationPage!.PopAsync(animated);
    }

    public Task PushModalAsync(Page page, bool animated)
    {
        return _rootNavigationPage!.Navigation.PushModalAsync(page, animated);
    }

    public Task PopModalAsync(bool animated)
    {
        // Popping with no modal shown is a no-op, not an error.
        if (HasModalPage is false)
        {
            return Task.CompletedTask;
        }
        return _rootNavigationPage!.Navigation.PopModalAsync(animated);
    }

    public NavigationPage? TopNavigationPage
    {
        get
        {
            NavigationPage? topMostNavigation = _rootNavigationPage;
            if (HasModalPage)
            {
                // Takes the last modal that is a NavigationPage, passing over plain modal pages
                // above it. If there is none, a push has no stack to go to, so it throws.
                topMostNavigation = topMostNavigation?.Navigation.ModalStack.OfType<NavigationPage>().LastOrDefault();
                if (topMostNavigation is null)
                {
                    throw new InvalidOperationException("Trying to push a non-modal page to a stack without navigation");
                }
            }
            return topMostNavigation;
        }
    }
}
