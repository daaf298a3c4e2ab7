/*
 * Exposes attached view data read-only, with an asynchronous refresh of those views.
 */
namespace Lantedor.Mobile.Core.Services;

public interface IViewLocatorService
{
    IReadOnlyCollection<AttachedViewData> Views { get; }

    Task RefreshViews();
}
