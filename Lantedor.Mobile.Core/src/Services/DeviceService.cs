/*
 * Forwards main-thread invocation requests to IThreadService and adds a fire-and-forget variant
 * that logs failures.
 */
using Lantedor.Mobile.Core.Extensions;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class DeviceService : IDeviceService
    {
        internal const string ObsoleteBeginInvokeMessage = "Use IThreadService instead";
        internal const bool ShouldObsoleteBeginInvokeProduceAnError = false;

        private readonly IThreadService _threadService;
        private readonly ILogger _logger;

        public DeviceService(IThreadService threadService, ILogger<DeviceService> logger)
        {
            _threadService = threadService;
            _logger = logger;
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            // Nothing is awaited here: the call returns at once, and an exception from the action
            // is only logged, never seen by the caller.
            _threadService.InvokeOnMainThreadAsync(action).OnException(exception => _logger.LogError(exception, $"{nameof(BeginInvokeOnMainThread)} with action failed")).FireAndForget();
        }
        public Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> action)
        {
            // These overloads hand back the task, so the caller gets the result and any exception
            // by awaiting it.
            return _threadService.InvokeOnMainThreadAsync(action);
        }
        public Task<T> BeginInvokeOnMainThreadAsync<T>(Func<Task<T>> action)
        {
            return _threadService.InvokeOnMainThreadAsync(action);
        }
    }
}
