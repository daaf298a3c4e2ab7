/*
 * Sets or clears the app icon's badge count through the CommunityToolkit badge API, running each
 * call on the main thread through IThreadService. Both methods return at once without awaiting
 * that work: the task is handed to OnException with a callback that logs errors, then to
 * FireAndForget.
 */
using Lantedor.Mobile.Core.Extensions;
using Microsoft.Extensions.Logging;
using CommunityCoreBadge = CommunityToolkit.Maui.ApplicationModel;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class BadgeService : IBadgeService
    {
        private readonly IThreadService _threadService;
        private readonly ILogger<BadgeService> _logger;

        public BadgeService(IThreadService threadService, ILogger<BadgeService> logger)
        {
            _threadService = threadService;
            _logger = logger;
        }

        public void ClearBadge()
        {
            _threadService.InvokeOnMainThreadAsync(() =>
              {
                  // Clearing is just a count of zero; ClearBadge and SetBadge(0) do the same thing
                  // apart from the logged message.
                  CommunityCoreBadge.Badge.Default.SetCount(0);
              })
              .OnException(ex => _logger.LogError(ex, "An error occured when clearing badge number."))
              .FireAndForget();
        }

        public void SetBadge(uint badgeNumber)
        {
            _threadService.InvokeOnMainThreadAsync(() =>
              {
                  CommunityCoreBadge.Badge.Default.SetCount(badgeNumber);
              })
              .OnException(ex => _logger.LogError(ex, "An error occured when setting badge number."))
              .FireAndForget();
        }
    }
}
