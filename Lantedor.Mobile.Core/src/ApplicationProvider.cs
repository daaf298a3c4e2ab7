namespace Lantedor.Mobile.Core;

using Extensions;

/// <summary>
/// Default implementation of <see cref="IApplicationProvider"/>.
/// </summary>
internal sealed class ApplicationProvider : IApplicationProvider
{
    /// <inheritdoc/>
    public Page MainPage => Application.Current.MainPage;

    /// <inheritdoc/>
    public Page CurrentPage => Application.Current.GetCurrentPage();
}
