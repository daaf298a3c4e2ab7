/*
 * Attempts to handle a link, and the bool result says whether it did.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface ILinkHandler
    {
        Task<bool> TryHandleAsync(string link);
    }
}
