/*
 * Adds and removes font-glyph toolbar items on the main page, keyed by glyph string so that each
 * glyph appears at most once. The dictionary is checked on the calling thread, while page changes
 * run on the main thread as fire-and-forget work whose failures are only logged.
 */
using Microsoft.Extensions.Logging;
using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Services;

internal sealed class GlobalToolbarService : IGlobalToolbarService
{
    private readonly IApplicationProvider _applicationProvider;
    private readonly IResourcesProviderService _resourcesProviderService;
    private readonly IThreadService _threadService;
    private readonly ILogger _logger;

    /// <summary>
    /// When the root is a FlyoutPage, the items go on its Detail page; a null page turns adds and
    /// removes into no-ops on screen.
    /// </summary>
    private Page? MainPage => _applicationProvider.MainPage is FlyoutPage flyout ? flyout.Detail : _applicationProvider.MainPage;
    private readonly IDictionary<string, ToolbarItem> _toolbarItems = new Dictionary<string, ToolbarItem>();

    public GlobalToolbarService(IApplicationProvider applicationProvider, IResourcesProviderService resourcesProviderService, IThreadService threadService, ILogger<IGlobalToolbarService> logger)
    {
        _applicationProvider = applicationProvider;
        _resourcesProviderService = resourcesProviderService;
        _threadService = threadService;
        _logger = logger;
    }

    public void RemoveIcon(string iconSource)
    {
        if (_toolbarItems.TryGetValue(iconSource, out var toolbarItem))
        {
            _threadService.InvokeOnMainThreadAsync(() =>
            {
                MainPage?.ToolbarItems.Remove(toolbarItem);
                // The dictionary entry is dropped only on the main thread, after the page update.
                _toolbarItems.Remove(iconSource);
            }).OnException(ex => _logger.LogError(ex, $"An error occured while removing a toolbarItem from mainpage")).FireAndForget();
        }
    }

    public void AddFontIcon(string iconSource, System.Windows.Input.ICommand iconCommand, Microsoft.Maui.Graphics.Color? iconColor = null)
    {
        // A glyph that is already tracked is ignored, even if its earlier add has not reached the
        // page yet.
        if (_toolbarItems.ContainsKey(iconSource)) return;
        ToolbarItem toolBarItemToAdd = CreateFontToolbarItem(iconSource, iconCommand, iconColor);

        // The item is recorded before the main-thread add runs, so a second call with the same
        // glyph is rejected immediately.
        _toolbarItems.Add(iconSource, toolBarItemToAdd);
        _threadService.InvokeOnMainThreadAsync(() =>
        {
            MainPage?.ToolbarItems.Add(toolBarItemToAdd);
        }).OnException(ex => _logger.LogError(ex, $"An error occured while adding a toolbarItem to mainpage")).FireAndForget();
    }

    private ToolbarItem CreateFontToolbarItem(string iconSource, System.Windows.Input.ICommand iconCommand, Microsoft.Maui.Graphics.Color? iconColor = null)
    {
        // Every item gets the same text from the STE_MENU_RETURNTOCALL resource and the GenFont
        // family, and is white unless a color is given.
        return new ToolbarItem
        {
            Text = _resourcesProviderService.GetString("STE_MENU_RETURNTOCALL"),
            IconImageSource = new FontImageSource
            {
                FontFamily = "GenFont",
                Glyph = iconSource,
                Color = iconColor ?? Microsoft.Maui.Graphics.Colors.White
            },
            Command = iconCommand,
            Order = ToolbarItemOrder.Primary
        };
    }
}
