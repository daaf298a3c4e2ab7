using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Mvvm;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// The internal implementation of the <see cref="IPageFactory"/>, used to create pages from a navigation URL.
/// </summary>
internal sealed class PageFactory : IPageFactory
{
    private readonly ILogger _logger;
    private readonly IPageInformation _pageInformation;
    private readonly IContainerProvider _containerProvider;

    public PageFactory(
        ILogger<PageFactory> logger,
        IContainerProvider containerProvider,
        IPageInformation pageInformation)
    {
        _logger = logger;
        _containerProvider = containerProvider;
        _pageInformation = pageInformation;
    }

    /// <inheritdoc />
    public IEnumerable<Page> GetPagesFromNavigationUrl(string? navigationUrl)
    {
        // Split on every '/', so "A/B" gives two ids, and a leading or trailing slash gives an
        // empty id. An empty URL gives one empty id.
        var pageIds = navigationUrl?.Split("/");

        // A null URL throws here. Anything else is left to the check after the loop.
        if (pageIds is null || pageIds.Length == 0)
        {
            throw new ArgumentException("No id in navigationUrl:" + navigationUrl);
        }

        var pages = new List<Page>(pageIds.Length);

        foreach (var pageId in pageIds)
        {
            // Ids with no registered page type are skipped without logging.
            var pageType = _pageInformation.GetPageType(pageId);

            if (pageType != null)
            {
                try
                {
                    var page = (Page)_containerProvider.Resolve(pageType);
                    SetAutoWireViewModelOnPage(page);
                    pages.Add(page);
                }
                catch (Exception e)
                {
                    // A page that fails to resolve is logged and skipped. The result may hold
                    // fewer pages than ids, in URL order.
                    _logger.LogError(e, "Unable to create the Page {pageType}", pageType);
                }
            }
        }

        // Throws only when not a single page could be created.
        if (pages.Count == 0)
        {
            throw new ArgumentException("Unable to create pages with url: " + navigationUrl);
        }

        return pages;
    }

    /// <summary>
    /// Ensure the page gets the correct AutoWireViewModel behavior. Uses <see cref="ViewModelHelper"/> to read and set the value.
    /// </summary>
    internal static void SetAutoWireViewModelOnPage(Page page)
    {
        // When navigating to a page, prism checks if there is a global AutoWireViewModel setting and if there isn't it atomatically sets AutoWireViewModel to true for current page
        // That's why we always set the value to true at first to replicate it.  But afterward the developpers are able to override it using a triple bool (null/true/false).
        // So we calculate if the value has been set and if not, we set it to true.
        if (ViewModelHelper.GetAutowireViewModel(page) is null)
        {
            ViewModelHelper.SetAutowireViewModel(page, true);
        }
    }
}
