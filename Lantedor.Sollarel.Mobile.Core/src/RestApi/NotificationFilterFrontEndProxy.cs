using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    /// <summary>
    /// Implementation for NotificationFilterFrontEndProxy
    /// </summary>
    public class NotificationFilterFrontEndProxy : INotificationFilterFrontEndProxy
    {
        [Dependency]
        private ISollarelAuthenticationProvider AuthenticationProvider { get; set; }

        [Dependency]
        private IEndPointProvider EndPointProvider { get; set; }

        [Dependency]
        private IIdentityService IdentityService { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public NotificationFilterFrontEndProxy()
        {
            // Dependencies are resolved in the constructor, so the endpoint, identity and
            // authentication members are set before any method runs.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Get all notification features available
        /// </summary>
        /// <returns>
        /// The result has a list of notification features available.
        /// </returns>
        public async Task<RestApiCommandResult<NotificationFeatureResult>> GetNotificationFeaturesAsync()
        {
            // Failures never escape as exceptions here; they are wrapped in the returned command
            // result, so callers must check the result instead of catching.
            try
            {
                var notificationFilterEndPoint = await EndPointProvider.GetNotificationFilterEndPointAsync();
                var credentials = await IdentityService.GetSecurityTokenAsync(AuthenticationProvider.CurrentSollarelCredentials);
                // No cancellation token is passed, so this request runs to completion once
                // started.
                return await new GetNotificationFeaturesCommand(notificationFilterEndPoint.RestUrl, credentials.AccessToken).ExecuteAsync();
            }
            catch (Exception e)
            {
                Logger.TraceError("GetNotificationFeaturesCommand Error: {0}", e);
                // The exception is carried inside the result, so the caller can inspect the cause
                // after it has been logged.
                return new RestApiCommandResult<NotificationFeatureResult>(e);
            }
        }

        /// <summary>
        /// Get notification schedule async for a camera and a list of source event type
        /// </summary>
        /// <param name="entityId">The guid of the entity</param>
        /// <param name="sourceEventType">The source event type for which to get the schedule</param>
        /// <param name="cancellationToken">The task cancellation token source</param>
        /// <returns>
        /// The result has the notification results for the camera and source event types given in parameter
        /// </returns>
        public async Task<RestApiCommandResult<NotificationScheduleResult>> GetNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType, CancellationToken cancellationToken)
        {
            try
            {
                var notificationFilterEndPoint = await EndPointProvider.GetNotificationFilterEndPointAsync();
                var credentials = await IdentityService.GetSecurityTokenAsync(AuthenticationProvider.CurrentSollarelCredentials);
                // Cancellation reaches only the command itself; endpoint and token lookups ahead
                // of it are not cancellable, and a cancellation exception ends up in the returned
                // result.
                return await new GetNotificationSchedulesCommand(notificationFilterEndPoint.RestUrl, entityId, sourceEventType, credentials.AccessToken).ExecuteAsync(cancellationToken);
            }
            catch (Exception e)
            {
                Logger.TraceError("GetNotificationSchedulesCommand Error: {0}", e);
                return new RestApiCommandResult<NotificationScheduleResult>(e);
            }
        }

        /// <summary>
        /// Set notification schedule async for a camera and a list of source event type
        /// </summary>
        /// <param name="entityId">The guid of the entity</param>
        /// <param name="sourceEventType">The source event type for which to get the schedule</param>
        /// <param name="notificationModel">Notification data model</param>
        /// <returns>
        /// The result has the notification results for the camera and source event types given in parameter
        /// </returns>
        public async Task<RestApiCommandResult<NotificationScheduleResult>> SetNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType, NotificationScheduleModel notificationModel)
        {
            // A null model throws before the try block, so it escapes to the caller instead of
            // being wrapped in a failed result like the other errors.
            if (notificationModel == null)
                throw new ArgumentNullException(nameof(notificationModel));

            try
            {
                var notificationFilterEndPoint = await EndPointProvider.GetNotificationFilterEndPointAsync();
                var credentials = await IdentityService.GetSecurityTokenAsync(AuthenticationProvider.CurrentSollarelCredentials);
                // The model is handed to the command as is; this method neither validates nor
                // copies its contents, and the call cannot be cancelled.
                return await new SetNotificationSchedulesCommand(notificationFilterEndPoint.RestUrl, entityId, sourceEventType, notificationModel, credentials.AccessToken).ExecuteAsync();
            }
            catch (Exception e)
            {
                Logger.TraceError("SetNotificationSchedulesCommand Error: {0}", e);
                return new RestApiCommandResult<NotificationScheduleResult>(e);
            }
        }
    }
}
