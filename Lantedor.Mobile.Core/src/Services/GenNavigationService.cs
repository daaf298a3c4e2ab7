/*
 * Drives app navigation through an IGenNavigation implementation and keeps page lifecycle
 * callbacks and awaited page results in step with the stacks. Each public operation is enqueued on
 * a FIFO queue and run on the main thread by InternalNavigationAsync, which turns any exception
 * into a failed NavigationResult. Forward navigation resolves a URL into pages, lets the current
 * view model veto, initializes the pages, pushes them, and raises NavigatedFrom and NavigatedTo.
 * Backward operations cancel the pending results of the pages they remove, pop those pages, raise
 * NavigatedTo on the revealed page and then OnDestroy on the removed ones.
 */
using CommunityToolkit.Diagnostics;
using Lantedor.Client.DataFlow;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Navigation;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using NavigationMode = Lantedor.Mobile.Core.Navigation.NavigationMode;

namespace Lantedor.Mobile.Core.Services;

internal sealed class GenNavigationService : INavigationService
{
    /// <summary>
    /// Style class added to the modal navigation page that wraps a PopupPage.
    /// </summary>
    public const string PopupNavigationStyleClassName = "PopupNavigationStyle";

    /// <summary>
    /// Shared parameters given to OnNavigatedTo on every backward move, so the revealed page sees
    /// NavigationMode.Back.
    /// </summary>
    public static readonly NavigationParameters NavigateBackParameters = new()
    {
        NavigationMode = NavigationMode.Back
    };

    /// <summary>
    /// Pages whose callers await a result; an entry's task is cancelled when its page is popped or
    /// the stacks are reset.
    /// </summary>
    private readonly CancellableNavigationTaskList _navigationTaskList = new();
    private readonly IGenNavigation _navImplementor;
    private readonly ILogger _logger;
    private readonly IPageFactory _pageFactory;
    /// <summary>
    /// Public navigation requests are enqueued here in call order.
    /// </summary>
    private readonly IFIFOQueue _queue = new FIFOQueue();
    private readonly INavigationPageLifeCycleService _navigationPageLifeCycleService;
    private readonly IThreadService _threadService;

    public GenNavigationService(
        ILogger<GenNavigationService> logger,
        IGenNavigation genNavigation,
        IPageFactory pageFactory,
        INavigationPageLifeCycleService navigationPageLifeCycleService,
        IThreadService threadService)
    {
        _navImplementor = genNavigation;
        _logger = logger;
        _pageFactory = pageFactory;
        _navigationPageLifeCycleService = navigationPageLifeCycleService;
        _threadService = threadService;
    }

    public bool IsNavigating => false;

    public Task<INavigationResult> GoBackAsync(bool? useModalNavigation = null, bool animated = true)
    {
        return _queue.Enqueue(
            () => InternalNavigationAsync(
                async () =>
                {
                    // Captured before popping, because CurrentPage changes once the pop completes.
                    Page oldPage = _navImplementor.CurrentPage;

                    // When no modal is open, a stack holding only the root page is not popped. The
                    // result awaited for the current page is still cancelled, so its caller is
                    // released.
                    if (!_navImplementor.HasModalPage && _navImplementor.NavigationStack.Count() <= 1)
                    {
                        _navigationTaskList.CancelTaskForPage(oldPage);
                        _logger.LogWarning("Attempt to navigate back passed root page");
                        return new NavigationResult { Success = false };
                    }

                    // NavigatedFrom runs while oldPage is still current. Cancelling its pending
                    // result releases a NavigateAsyncWithResult caller, which then receives a
                    // failed result.
                    _navigationPageLifeCycleService.OnNavigatedFrom(oldPage);
                    _navigationTaskList.CancelTaskForPage(oldPage);

                    Page? rootNavigationPage = null;
                    // When the current page is the only page in a modal, the whole modal is
                    // closed, so its wrapping navigation page is kept for destruction after the
                    // pop.
                    if (IsOnRootOfModal())
                    {
                        rootNavigationPage = _navImplementor.TopNavigationPage;

                        /*
                         * When popping a modal page with a modal transition, this causes a wierd behavior due to the navigation bar of the
                         * modal getting animated.  If UseModalNavigation is null or true, it is the same and really the parameter 
                         * on modal pages has no meaning.
                         * Forcing animated to false in this case, because a popup will not have a navigation bar and this wierd behavior
                         * wont happen.
                         *    
                         */
                        await _navImplementor.PopModalAsync(animated && oldPage is not PopupPage);
                    }
                    else
                    {
                        // Otherwise only the top page of the current stack is popped, even when
                        // that stack is inside a modal.
                        await _navImplementor.PopAsync(animated);
                    }

                    // NavigatedTo on the revealed page precedes OnDestroy on the popped page.
                    _navigationPageLifeCycleService.OnNavigatedTo(_navImplementor.CurrentPage, NavigateBackParameters);
                    _navigationPageLifeCycleService.OnDestroy(oldPage);

                    // When doing Modal pop - the modal navigation page needs to be destroyed as well
                    if (rootNavigationPage is not null)
                    {
                        _navigationPageLifeCycleService.OnDestroy(rootNavigationPage);
                    }

                    return new NavigationResult { Success = true };
                }));
    }

    public Task<INavigationResult> GoBackToRootAsync()
    {
        return _queue.Enqueue(
            () => InternalNavigationAsync(
                async () =>
                {
                    // Cancels every pending result, closes all modals and pops to the root without
                    // animation; the root then gets NavigatedTo in back mode.
                    await GoBackToRootAndDestroyStack();
                    _navigationPageLifeCycleService.OnNavigatedTo(_navImplementor.CurrentPage, NavigateBackParameters);
                    return new NavigationResult { Success = true };
                }));
    }

    public Task<INavigationResult> CloseAllModalAsync()
    {
        return _queue.Enqueue(
            () => InternalNavigationAsync(
                async () =>
                {
                    // With no modal open, nothing changes and success is still returned. Otherwise
                    // all pending results are cancelled, including those of pages on the main
                    // stack.
                    if (_navImplementor.HasModalPage)
                    {
                        _navigationPageLifeCycleService.OnNavigatedFrom(_navImplementor.CurrentPage);
                        _navigationTaskList.CancelAllTask();
                        List<Page> pagesStack = await CloseAllModalPage();
                        // Pages are destroyed only after every modal is popped.
                        pagesStack.ForEach(_navigationPageLifeCycleService.OnDestroy);
                        _navigationPageLifeCycleService.OnNavigatedTo(_navImplementor.CurrentPage, NavigateBackParameters);
                    }

                    return new NavigationResult { Success = true };
                }));
    }

    public Task<INavigationResult> NavigateAsync(
        string navigationUrl,
        NavigationParameters? parameters = null,
        bool? useModalNavigation = null,
        bool animated = true,
        NavigationType navigationType = NavigationType.Add)
    {
        // ExecuteNavigateAsync treats a null useModalNavigation as non-modal.
        return _queue.Enqueue(
            () => ExecuteNavigateAsync(navigationUrl, parameters, useModalNavigation, animated, navigationType));
    }

    public async Task<INavigationResult<T?>> NavigateAsyncWithResult<T>(
        string navigationUrl, TaskCompletionNavigationParameters<T> parameters, bool animated = true)
    {
        T? result = default;
        INavigationResult? navigationResult = null;
        // With null parameters nothing is navigated, and the result carries default(T) and no
        // inner navigation result.
        if (parameters is not null)
        {
            //Setting IsNavigationModal to true because this won't really be a part of a natural navigation flow. 
            //Regardless of if the user wants it to be modal or not, it always has to be because it has a TaskCompletionSource.
            parameters = (TaskCompletionNavigationParameters<T>)NavigationParameters.CreateFrom(
                parameters, navigationUrl, useModalNavigation: true, animated);

            var parametersResultSource = parameters.TaskCompletion;

            Page? pageToNavigateTo = null;
            var queuedNavigationTask = _queue.Enqueue(
                async () =>
                {
                    INavigationResult innerResult = await ExecuteNavigateAsync(
                        navigationUrl, parameters, parameters.IsNavigationModal, parameters.IsNavigationAnimated,
                        NavigationType.Add);

                    // A failed navigation faults the TaskCompletionSource with the navigation's
                    // exception, or with an InvalidOperationException when none was recorded. The
                    // result is then not awaited below.
                    if (!innerResult.Success)
                    {
                        parameters.TaskCompletion.SetException(innerResult.Exception
                                                               ?? new InvalidOperationException(
                                                                   "Unknown error ocurred while trying to navigate to " +
                                                                   navigationUrl));
                        return innerResult;
                    }

                    // The page current after the push is registered, so a back navigation or a
                    // stack reset can cancel its result.
                    pageToNavigateTo = _navImplementor.CurrentPage;
                    _navigationTaskList.AddTask(pageToNavigateTo, parametersResultSource);
                    return innerResult;
                });

            // Only the navigation runs inside the queue. The result is awaited after the queued
            // work completes, so other navigations, including one that closes this page, can run
            // in the meantime.
            navigationResult = await queuedNavigationTask;

            if (navigationResult.Success)
            {
                try
                {
                    // A cancellation by a back navigation or a stack reset surfaces here as an
                    // exception and becomes a failed result.
                    result = await parameters.TaskCompletion.Task;
                }
                catch (Exception e)
                {
                    navigationResult = new NavigationResult
                    {
                        Success = false,
                        Exception = e
                    };
                }

                // Example: the page supplies its result, its entry is still registered, so
                // RemoveTask returns true and GoBackAsync closes the page. If the user backed out
                // first, CancelTaskForPage has already removed the entry, RemoveTask returns
                // false, and nothing more is popped.
                var isNavigationCanceled = _navigationTaskList.RemoveTask(pageToNavigateTo);

                if (isNavigationCanceled)
                {
                    await GoBackAsync(useModalNavigation: true, animated: animated);
                }
            }
        }

        return new NavigationResult<T?>(result, navigationResult);
    }

    public Task<INavigationResult<T?>> NavigateFromActivePageAsyncWithResult<T>(
        string navigationUrl, TaskCompletionNavigationParameters<T> parameters, bool animated = true)
    {
        return NavigateAsyncWithResult(navigationUrl, parameters, animated);
    }

    private Task<INavigationResult> ExecuteNavigateAsync(
        string navigationUrl,
        NavigationParameters? parameters,
        bool? useModalNavigation,
        bool animated,
        NavigationType navigationType)
    {
        // Builds fresh parameters from the caller's, defaulting useModalNavigation to false.
        var newNavParameters =
            NavigationParameters.CreateFrom(parameters, navigationUrl, useModalNavigation ?? false, animated);

        return InternalNavigationAsync(
            () => ChangeNavigationStackAsync(navigationUrl, newNavParameters, navigationType));
    }

    private async Task<INavigationResult> ChangeNavigationStackAsync(
        string navigationUrl, NavigationParameters parameters, NavigationType navigationType)
    {
        // A view model that refuses leaves the stack untouched, yet success is reported.
        if (await CanNavigateAsync(parameters) == false)
        {
            return new NavigationResult { Success = true };
        }

        // A URL can resolve to several pages. They are pushed in the order returned, and the last
        // one becomes the top page.
        List<Page> pages = _pageFactory.GetPagesFromNavigationUrl(navigationUrl).ToList();
        bool isMultiPageNavigation = pages.Count > 1;
        bool isNavigationModal = parameters!.IsNavigationModal;

        try
        {
            // The first page is initialized while IsNavigationModal still holds the requested
            // value; the other pages see false when a modal navigation has several pages. An
            // initialization exception returns a failed result before the stack changes.
            await _navigationPageLifeCycleService.OnInitializeAsync(pages.FirstOrDefault()!, parameters);

            // Transforming modal multi-page navigation to regular multi-page navigation.
            // In doubt, it has always been treated like regular multi-page navigation anyway.
            if (isNavigationModal && isMultiPageNavigation)
            {
                parameters.IsNavigationModal = false;
            }

            await pages.Skip(1).AwaitOrCancelAsync(
                page => _navigationPageLifeCycleService.OnInitializeAsync(page, parameters));
        }
        catch (Exception e)
        {
            return CreateAndLogNavigationError(e, "Error while initializing view model for {navigationUrl}",
                navigationUrl);
        }

        // Modal navigation always adds on top, so a RemoveAllPage request is downgraded to Add.
        if (isNavigationModal && navigationType == NavigationType.RemoveAllPage)
        {
            _logger.LogWarning("RemoveAllPage is ignored when navigating modal. Setting it back to Add");
            navigationType = NavigationType.Add;
        }

        var isAnimated = parameters.IsNavigationAnimated;
        // Clearing the stack already raises NavigatedFrom on the old page, so the else branch
        // raises it only when no reset happens. Pushes after a reset are not animated.
        if (navigationType == NavigationType.RemoveAllPage)
        {
            isAnimated = false;
            await GoBackToRootAndDestroyStack();
        }
        else
        {
            _navigationPageLifeCycleService.OnNavigatedFrom(_navImplementor.CurrentPage);
        }

        foreach (var page in pages)
        {
            try
            {
                // PushPageAsync is called before the flag is cleared, so in a modal multi-page
                // navigation only the first page is pushed modally. Example: modal pages A and B
                // push A wrapped in a new GenNavigationPage, then push B with PushAsync.
                Task navigationTask = PushPageAsync(page, isNavigationModal, isAnimated);
                // Don't apply modal nav after first page because this will cause to stack all pages inside a different navigation page.
                if (isMultiPageNavigation)
                {
                    isNavigationModal = false;
                }

                await navigationTask;
            }
            catch (Exception exception)
            {
                // A failed push stops the loop, leaves the pages already pushed on the stack and
                // skips NavigatedTo.
                return CreateAndLogNavigationError(
                    exception, "Error pushing page: {name} to the genNavigation stack", page.GetType().Name);
            }
        }

        Page currentTopPage = _navImplementor.CurrentPage;

        // NavigatedTo sees whether the last push was modal: false for a multi-page navigation, the
        // requested value for a single page.
        parameters.IsNavigationModal = isNavigationModal;
        try
        {
            _navigationPageLifeCycleService.OnNavigatedTo(currentTopPage, parameters);
        }
        catch (Exception exception)
        {
            return CreateAndLogNavigationError(
                exception, "Failed to call NavigatedTo the new Top page of the navigation stack: {name}",
                currentTopPage?.GetType().Name);
        }

        return new NavigationResult { Success = true };
    }

    private NavigationResult CreateAndLogNavigationError(Exception exception, string errorMessage,
        params object[] args)
    {
        // Logs with the message template and its arguments.
        _logger.LogError(exception, errorMessage, args);
        return new NavigationResult { Exception = exception, Success = false };
    }

    private async Task<bool> CanNavigateAsync(NavigationParameters navigationParameters)
    {
        // Only a binding context that implements IConfirmNavigation can veto. A missing page or
        // any other context allows navigation.
        if (_navImplementor.CurrentPage?.BindingContext is IConfirmNavigation confirmNavigation)
        {
            return await confirmNavigation.CanNavigateAsync(navigationParameters);
        }

        return true;
    }

    private async Task GoBackToRootAndDestroyStack()
    {
        // Order matters: NavigatedFrom, cancel all pending results, close the modals, collect the
        // main-stack pages above the root, pop to root, then destroy the collected pages once they
        // are off the stack.
        _navigationPageLifeCycleService.OnNavigatedFrom(_navImplementor.CurrentPage);
        _navigationTaskList.CancelAllTask();
        List<Page> pagesStack = await CloseAllModalPage();
        pagesStack.AddRange(_navImplementor.NavigationStack.Skip(1));

        await _navImplementor.PopToRootAsync(false);
        pagesStack.ForEach(_navigationPageLifeCycleService.OnDestroy);
    }

    private async Task<List<Page>> CloseAllModalPage()
    {
        List<Page> pagesStack = new();
        // Each pass records the top modal's stack and its wrapping navigation page, then pops that
        // modal without animation until none remains.
        while (_navImplementor.HasModalPage)
        {
            pagesStack.AddRange(_navImplementor.NavigationStack);
            pagesStack.Add(_navImplementor.TopNavigationPage!);

            await _navImplementor.PopModalAsync(false);
        }

        return pagesStack;
    }

    private async Task<INavigationResult> InternalNavigationAsync(Func<Task<INavigationResult>> navigation)
    {
        try
        {
            // Any exception, including one from the thread service, becomes a failed result
            // instead of faulting the queued task.
            return await _threadService.InvokeOnMainThreadAsync(navigation);
        }
        catch (Exception exc)
        {
            return CreateAndLogNavigationError(exc, "Navigation failed");
        }
    }

    private bool IsOnRootOfModal()
    {
        // Having a ModalPage points to the fact that we are in a modal
        // And a navigation stack with only one page imply that we are on the root page of it.
        return _navImplementor.HasModalPage && _navImplementor.NavigationStack.Count() == 1;
    }

    private Task PushPageAsync(Page page, bool isModal, bool isAnimated)
    {
        if (isModal)
        {
            // A modal page is wrapped in a new GenNavigationPage, so it is presented with its own
            // navigation stack.
            var modalNavigationPage = new GenNavigationPage(this, page);

            var animated = isAnimated;
            // Popup pages are pushed without animation, and their wrapper gets the popup style
            // class.
            if (page is PopupPage)
            {
                animated = false;
                ApplyPopupStyle(modalNavigationPage);
            }

            return _navImplementor.PushModalAsync(modalNavigationPage, animated);
        }

        return _navImplementor.PushAsync(page, isAnimated);
    }

    private static void ApplyPopupStyle(NavigationPage modalNavigationPage)
    {
        // StyleClass can be null, so a new list is created in that case; otherwise the class name
        // is appended to the existing classes.
        var styleClassesForModal = modalNavigationPage.StyleClass ?? new List<string>();
        styleClassesForModal.Add(PopupNavigationStyleClassName);
        modalNavigationPage.StyleClass = styleClassesForModal;
    }
}
