/*
 * Loads and saves notification schedules for an entity through the injected notification service,
 * and keeps the last returned "always" flag, entity id and schedule list. Only one load runs at a
 * time: LoadNotificationScheduleAsync creates a cancellation token source and a task completion
 * source under m_lock, and its finally block clears both and completes the latter. Cancel only
 * signals the token, while CancelAsync also returns a task that finishes once the running load has
 * cleaned up. Saving maps the setting to a schedule model and does not touch that state, so it can
 * run alongside a load. Both operations log failures and rethrow them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;

using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    /// <summary>
    /// Notification Schedule View model.
    /// </summary>
    public class NotificationScheduleViewModel
    {
        /// <summary>
        /// Guards the two fields below, which are set together when a load starts and cleared
        /// together when it ends; CallInProgress reads the token source to tell whether a load is
        /// running.
        /// </summary>
        private object m_lock = new object();

        // Mutable
        private CancellationTokenSource m_cancellationTokenSource;
        /// <summary>
        /// Given the result 0 in the load's finally block, so it signals that the load has finished
        /// and cleaned up, whether it returned, was canceled or threw.
        /// </summary>
        private TaskCompletionSource<int> m_loadScheduleTaskCompletionSource;

        /// <summary>
        /// Gets whether a call is in progress.
        /// </summary>
        public bool CallInProgress => m_cancellationTokenSource != null;

        /// <summary>
        /// Gets the alert schedule "Always" setting.
        /// </summary>
        public bool AlwaysEnabled { get; private set; }

        /// <summary>
        /// Gets the EntityId.
        /// </summary>
        public Guid EntityId { get; private set; }

        /// <summary>
        /// Gets the schedule list.
        /// </summary>
        public List<ScheduleModel> Schedules { get; private set; }

        /// <summary>
        /// Instance of the notification service.
        /// </summary>
        [Dependency]
        private INotificationService NotificationService { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public NotificationScheduleViewModel()
        {
            // NotificationService is a [Dependency] property read by both service calls, so
            // dependency resolution happens before anything else.
            this.ResolveAllDependencies();
            this.Schedules = new List<ScheduleModel>();
            this.m_cancellationTokenSource = null;
            this.m_loadScheduleTaskCompletionSource = null;
        }

        /// <summary>
        /// Cancels the async operation.
        /// </summary>
        public void Cancel()
        {
            lock (m_lock)
            {
                // With no load running there is nothing to signal; Cancel returns without waiting
                // for the load to stop.
                if (m_cancellationTokenSource != null)
                {
                    m_cancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Cancels the async operation.
        /// </summary>
        public Task CancelAsync()
        {
            Task cancelTask;

            lock (m_lock)
            {
                // No load is running, so an already completed task is returned.
                if (m_cancellationTokenSource == null)
                {
                    cancelTask = Task.FromResult(0);
                }
                else
                {
                    // A token source without its completion source means the pair was not set
                    // together; this throws rather than return a task that could never complete.
                    if (m_loadScheduleTaskCompletionSource == null)
                    {
                        throw new Exception("Inconsistent states: m_cancellationTokenSource vs m_loadScheduleTaskCompletionSource");
                    }

                    // The task is captured inside the lock before signaling, so the load's finally
                    // block cannot null the field first.
                    cancelTask = m_loadScheduleTaskCompletionSource.Task;
                    m_cancellationTokenSource.Cancel();
                }
            }

            // Completes when the load's finally block calls TrySetResult; since the source only
            // ever gets a result, the caller never sees the load's exception here.
            return Task.WhenAll(new Task[] { cancelTask });
        }

        /// <summary>
        /// Creates the alert schedules for the selected source.
        /// </summary>
        /// <param name="entityId">The uid of the entity.</param>
        /// <param name="sourceEventType">see <see cref="NotificationSourceEventType"/></param>
        /// <param name="notificationSetting">The notification setting, containing schedules and always on/enabled setting</param>
        public async Task CreateUpdateNotificationScheduleAsync(
            Guid entityId,
            NotificationSourceEventType sourceEventType,
            NotificationSetting notificationSetting)
        {
            if (notificationSetting == null)
            {
                throw new ArgumentNullException(nameof(notificationSetting));
            }

            try
            {
                // The shared mapper converts the caller's setting to the service model; this call
                // uses no token source, so it is neither blocked by nor tracked for a running
                // load.
                var scheduleModel = ConfigAutoMapperFactory.SharedMapperInstance.Map<NotificationSetting, NotificationScheduleModel>(notificationSetting);
                var dataModel = await NotificationService.CreateUpdateNotificationScheduleAsync(entityId, sourceEventType, scheduleModel);
                // The returned model, not the input, is applied, so the properties mirror what the
                // service sent back.
                UpdateProperties(dataModel);
            }
            catch (NotificationServiceException e)
            {
                Logger.TraceError("NotificationScheduleViewModel CreateUpdateNotificationScheduleAsync service call failed : {0}", e);
                // The two handlers differ only in log text; the exception still reaches the
                // caller.
                throw;
            }
            catch (Exception e)
            {
                Logger.TraceError("NotificationScheduleViewModel CreateUpdateNotificationScheduleAsync failed : {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Loads the alert schedules for the selected source.
        /// </summary>
        /// <param name="entityId">The unique identifier of the entity.</param>
        /// <param name="sourceEventType">The type of the alert source.</param>
        public async Task LoadNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType)
        {
            lock (m_lock)
            {
                // Checked and set under the same lock so two concurrent loads cannot both pass; a
                // second caller gets InvalidOperationException until the first one finishes.
                if (CallInProgress)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSource = new CancellationTokenSource();
                m_loadScheduleTaskCompletionSource = new TaskCompletionSource<int>();
            }

            try
            {
                var scheduleModel = await NotificationService.LoadNotificationScheduleAsync(entityId, sourceEventType, m_cancellationTokenSource.Token);

                // If cancel was signaled after the service returned, the result is dropped and the
                // previous AlwaysEnabled, EntityId and Schedules stay as they were; the finally
                // block still completes the completion source.
                if (m_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    lock (m_lock)
                    {
                        m_cancellationTokenSource.Dispose();
                        m_cancellationTokenSource = null;
                    }
                    return;
                }

                UpdateProperties(scheduleModel);
            }
            catch (NotificationServiceException e)
            {
                Logger.TraceError("NotificationScheduleViewModel LoadNotificationScheduleAsync service call failed : {0}", e);
                throw;
            }
            catch (Exception e)
            {
                Logger.TraceError("NotificationScheduleViewModel LoadNotificationScheduleAsync failed : {0}", e);
                throw;
            }
            finally
            {
                lock (m_lock)
                {
                    // Null-conditional because the canceled path above has already disposed and
                    // cleared the token source.
                    m_cancellationTokenSource?.Dispose();
                    m_cancellationTokenSource = null;

                    if (m_loadScheduleTaskCompletionSource != null)
                    {
                        m_loadScheduleTaskCompletionSource.TrySetResult(0);
                    }
                    m_loadScheduleTaskCompletionSource = null;
                }
            }
        }

        private void UpdateProperties(NotificationScheduleModel dataModel)
        {
            AlwaysEnabled = dataModel.AlwaysEnabled;
            EntityId = dataModel.EntityId;
            // A new list is built rather than clearing the old one, so a list obtained earlier
            // from Schedules keeps its old contents.
            Schedules = new List<ScheduleModel>();
            foreach (var schedule in dataModel.Schedules)
            {
                Schedules.Add(schedule);
            }
        }
    }
}
