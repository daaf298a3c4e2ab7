/*
 * Shows a text message as a toast, either long or short.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface IToastPresenter
    {
        void DisplayLongToast(string message);

        void DisplayShortToast(string message);
    }
}
