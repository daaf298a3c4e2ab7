namespace Lantedor.Mobile.Core;

public interface IApplicationProvider
{
    Page MainPage { get; }

    Page CurrentPage { get; }
}
