/*
 * Handles a link right away, or processes a link that was saved earlier.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface ILinkHandlerService
    {
        Task HandleLinkAsync(string link);
        Task ProcessSavedLinkAsync();
    }
}
