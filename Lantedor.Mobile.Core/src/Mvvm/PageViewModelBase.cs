/*
 * Gives page view models their navigation behaviour by forwarding each navigation and
 * initialization step to the child view models found under the registered page. The page comes
 * from the view-model-to-view registry in ViewModelHelper, so a view model whose page is not
 * registered gets no child calls. The modal flag is copied from the initialization parameters, and
 * the appearing and disappearing callbacks track whether the page is shown.
 */
using System.Collections.Generic;
using Lantedor.Mobile.Core.Commands;
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Navigation;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Services.Analytics;
using Lantedor.Mobile.Core.Services.Commands;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Lantedor.Mobile.Core.Mvvm;

public abstract class PageViewModelBase : ViewModelBase, IRotateAware
{
    private string _title = string.Empty;
    private bool _isModalPage;

    /// <summary>
    /// Set by OnAppearing and cleared by OnDisappearing.
    /// </summary>
    protected bool IsDisplayed { get; set; }
    protected INavigationService NavigationService { get; }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    /// <summary>
    /// Gets a value indicating if the page is modal or not
    /// </summary>
    public bool IsModalPage
    {
        get => _isModalPage;
        set => SetProperty(ref _isModalPage, value);
    }

    /// <summary>
    /// Gets a value indicating if the page supports landscape mode.
    /// </summary>
    public virtual bool SupportsLandscape => DeviceInfo.Idiom == DeviceIdiom.Tablet;

    protected PageViewModelBase(
        INavigationService navigationService,
        ICommandBuilder commandBuilder)
        : base(commandBuilder)
    {
        NavigationService = navigationService;
    }

    /// <summary>
    /// The base answer is awaited first, but the children are still asked even when it is false.
    /// The first child that refuses ends the loop with false, and any later children are not asked.
    /// </summary>
    public override async Task<bool> CanNavigateAsync(NavigationParameters parameters)
    {
        var canNavigate = await base.CanNavigateAsync(parameters);
        foreach (var confirmNavigationChild in GetChildren<IConfirmNavigation>())
        {
            var canNavigateFromChild = await confirmNavigationChild.CanNavigateAsync(parameters);
            if (!canNavigateFromChild)
                return false;
        }

        // Reached only when every child agreed, so the base result decides.
        return canNavigate;
    }

    public override async Task OnNavigatedFrom()
    {
        await base.OnNavigatedFrom();

        foreach (var navigatedAware in GetChildren<INavigatedAware>())
            await navigatedAware.OnNavigatedFrom();

        // Cleared after every child's OnNavigatedFrom has finished.
        IsBusy = false;
    }

    public override async Task OnNavigatedTo(NavigationParameters parameters)
    {
        // Track Page
        await base.OnNavigatedTo(parameters);
        // The page view is tracked after the base call and before children are notified. The name
        // has the "Lantedor.Mobile." prefix stripped, as in GetFriendlyName.
        AnalyticsService.TrackPage(GetFriendlyName());

        // The orientation event is published before the children hear OnNavigatedTo.
        var supportedOrientationsChangeEvent = InstanceResolver.Resolve<SupportedOrientationsChangeEvent>();
        supportedOrientationsChangeEvent.Publish(this, false);

        foreach (var navigatedAware in GetChildren<INavigatedAware>())
            await navigatedAware.OnNavigatedTo(parameters);
    }

    public override async Task InitializeAsync(NavigationParameters parameters)
    {
        await base.InitializeAsync(parameters);

        // Set after the base initialization and before the children are initialized.
        IsModalPage = parameters.IsNavigationModal;

        foreach (var initializeAwareChild in GetChildren<IInitializeAsync>())
            await initializeAwareChild.InitializeAsync(parameters);
    }

    public virtual void OnAppearing()
    {
        IsDisplayed = true;
    }

    public virtual void OnDisappearing()
    {
        IsDisplayed = false;
    }

    /// <summary>
    /// Runs lazily. An unregistered page gives an empty sequence instead of an error.
    /// </summary>
    protected IEnumerable<T> GetChildren<T>(bool onlyReturnViewModels = true) where T : class
    {
        if (GetCurrentPage() is not { } parent)
            yield break;

        foreach (var child in parent.GetChildren<T>(onlyReturnViewModels))
            yield return child;
    }

    /// <summary>
    /// For a FlyoutPage the Detail page is returned, so children are looked up in the detail
    /// content rather than in the flyout. GetPage returns null when no Page is registered for this
    /// view model.
    /// </summary>
    private Page GetCurrentPage()
    {
        var page = ViewModelHelper.GetPage(this);
        return page switch
        {
            FlyoutPage flyoutPage => flyoutPage.Detail,
            _ => page
        };
    }
}
