using Lantedor.Mobile.Core.Events;
using Microsoft.Maui.ApplicationModel;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Opens a link through the injected implementation. On Android it also waits until the app
    /// comes back to the foreground.
    /// </summary>
    internal sealed class BrowserService : IBrowserService
    {
        private readonly AppLifeCycleEvent _appLifeCycleEvent;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IBrowserServiceImplementation _browserServiceImplementation;

        public BrowserService(IDeviceInfoService deviceInfoService, IBrowserServiceImplementation browserServiceImplementation, AppLifeCycleEvent appLifeCycleEvent)
        {
            _deviceInfoService = deviceInfoService;
            _browserServiceImplementation = browserServiceImplementation;
            _appLifeCycleEvent = appLifeCycleEvent;
        }

        public async Task OpenUriAsync(Uri uri)
        {
            await _browserServiceImplementation.OpenUriAsync(uri);

            //We need to wait for the app to resume because opening the uri from an external web browser request is asynchronous
            if (_deviceInfoService.DeviceOS == DeviceOS.Android)
            {
                await WaitForAppToResumeAsync();
            }
        }

        /// <summary>
        /// Waits for the app to be in foreground after returning from an external web browser.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        private async Task WaitForAppToResumeAsync()
        {
            // Only the first OnResume sets the result. If no OnResume step is ever published, the
            // returned task never completes.
            var appResumedTaskCompletionSource = new TaskCompletionSource<bool>();
            _appLifeCycleEvent.Subscribe(step =>
            {
                if (step == AppLifeCycleStep.OnResume)
                {
                    appResumedTaskCompletionSource.TrySetResult(true);
                }
            });

            try
            {
                await appResumedTaskCompletionSource.Task;
            }
            finally
            {
                // The subscription is removed even if the wait ends with an exception.
                _appLifeCycleEvent.Unsubscribe();
            }
        }
    }
}
