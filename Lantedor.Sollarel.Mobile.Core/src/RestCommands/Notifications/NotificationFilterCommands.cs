using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Lantedor.Mobile.Core.Attributes;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications
{
    /// <summary>
    /// GET {notification filter}/api/v1/features: the notification features of the user's
    /// accounts, for example {"FeatureFlags":{"pushnotifications":true}}.
    /// </summary>
    public class GetNotificationFeaturesCommand : RestApiGetCommand<NotificationFeatureResult>
    {
        public GetNotificationFeaturesCommand(Uri baseUrl, string bearerToken)
            : base(SollarelApiHelper.DefaultCommandTimeoutInSecs, baseUrl, "api/v1/features", SollarelApiHelper.BearerJsonHeaders(bearerToken, false))
        {
        }
    }

    /// <summary>
    /// GET {notification filter}/api/v1/schedules/{entityId}/{source event type}: the schedule of
    /// one entity for one event type; 404 when none is stored.
    /// </summary>
    public class GetNotificationSchedulesCommand : RestApiGetCommand<NotificationScheduleResult>
    {
        public GetNotificationSchedulesCommand(Uri baseUrl, Guid entityId, NotificationSourceEventType sourceEventType, string bearerToken)
            : base(SollarelApiHelper.DefaultCommandTimeoutInSecs, baseUrl, NotificationScheduleSubUrl.Get(entityId, sourceEventType), SollarelApiHelper.BearerJsonHeaders(bearerToken, false))
        {
        }
    }

    /// <summary>
    /// PUT {notification filter}/api/v1/schedules/{entityId}/{source event type} with the schedule as
    /// JSON; the service answers with the schedule it stored (409 on a conflicting change).
    /// </summary>
    public class SetNotificationSchedulesCommand : RestApiPutCommand<NotificationScheduleResult>
    {
        public SetNotificationSchedulesCommand(Uri baseUrl, Guid entityId, NotificationSourceEventType sourceEventType, NotificationScheduleModel notificationModel, string bearerToken)
            : base(SollarelApiHelper.DefaultCommandTimeoutInSecs, baseUrl, NotificationScheduleSubUrl.Get(entityId, sourceEventType),
                  Encoding.UTF8.GetBytes(SerializationHelper.ToJson(notificationModel)), SollarelApiHelper.BearerJsonHeaders(bearerToken, true))
        {
        }
    }

    internal static class NotificationScheduleSubUrl
    {
        /// <summary>
        /// The event type is sent by its [Value] wire name.
        /// </summary>
        public static string Get(Guid entityId, NotificationSourceEventType sourceEventType)
        {
            var value = typeof(NotificationSourceEventType).GetField(sourceEventType.ToString())
                .GetCustomAttributes<ValueAttribute>().First().Value;
            return $"api/v1/schedules/{entityId:D}/{value}";
        }
    }
}
