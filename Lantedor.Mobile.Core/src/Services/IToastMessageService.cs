/*
 * Abstracts showing a toast message, with separate long and short display durations.
 */
namespace Lantedor.Mobile.Core.Services;

public interface IToastMessageService
{
    void DisplayLongToast(string message);

    void DisplayShortToast(string message);
}
