/*
 * Async clipboard text access, with one setter and one getter.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IClipboardService
    {
        Task SetTextAsync(string text);
        Task<string> GetTextAsync();
    }
}
