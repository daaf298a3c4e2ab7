/*
 * Calls the notification filter front end and returns RestApiCommandResult wrappers. It gets or
 * sets a notification schedule for an entity id and source event type, and reads the notification
 * features. Only the get call accepts a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    public interface INotificationFilterFrontEndProxy
    {
        Task<RestApiCommandResult<NotificationScheduleResult>> GetNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType, CancellationToken cancellationToken);

        Task<RestApiCommandResult<NotificationScheduleResult>> SetNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType, NotificationScheduleModel notificationModel);

        Task<RestApiCommandResult<NotificationFeatureResult>> GetNotificationFeaturesAsync();
    }
}
