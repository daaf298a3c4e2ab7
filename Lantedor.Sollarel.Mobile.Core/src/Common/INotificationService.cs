/*
 * Reads the available notification features, and loads or creates/updates a notification schedule
 * keyed by an entity id and a source event type. Only loading takes a cancellation token, so saves
 * can't be cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public interface INotificationService
    {
        Task<NotificationFeatureModel> GetNotificationFeaturesAsync();

        Task<NotificationScheduleModel> LoadNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType, CancellationToken cancellationToken);

        Task<NotificationScheduleModel> CreateUpdateNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType, NotificationScheduleModel notificationModel);
    }
}
