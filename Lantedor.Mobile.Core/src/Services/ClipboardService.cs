/*
 * Reads and writes plain text on the system clipboard by handing each call to the injected thread
 * service instead of touching the clipboard directly.
 */
using MicrosoftMauiAppModel = Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class ClipboardService : IClipboardService
    {
        private readonly IThreadService _threadService;

        public ClipboardService(IThreadService threadService)
        {
            _threadService = threadService;
        }

        public Task SetTextAsync(string text)
        {
            // Clipboard access is run on the main thread.
            return _threadService.InvokeOnMainThreadAsync(() => MicrosoftMauiAppModel.Clipboard.Default.SetTextAsync(text));
        }

        /// <summary>
        /// Returns the thread service's task, so callers await the clipboard text through the same
        /// main-thread call that writes use.
        /// </summary>
        public Task<string> GetTextAsync()
        {
            return _threadService.InvokeOnMainThreadAsync(() => MicrosoftMauiAppModel.Clipboard.Default.GetTextAsync());
        }
    }
}
