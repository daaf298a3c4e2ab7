/*
 * Keeps a camera's notification schedules in two layers. An inner schedule view model holds the
 * loaded state and makes the service calls, while ScheduleModels and AlwaysEnabled hold the
 * editable copy that the screen binds to. Loading and saving both go through the inner model and
 * then call DiscardChanges, which rebuilds the copy from it and clears the dirty flag.
 * SaveSchedule targets SearchedEntity, which loading sets. Cancelling and disposing only cancel
 * the inner model's request.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.Sollarel.Mobile.Core.Common;
    using Lantedor.Sollarel.Mobile.Core.Common.Notifications;
    using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;
    using Lantedor.Sollarel.Mobile.Core.ViewModels;

    /// <summary>
    /// The notification schedules of one camera as the settings screen edits them: loaded from the
    /// notification service, changed in place (dirty until saved), saved back or discarded.
    /// </summary>
    public class NotificationsSettingsViewModel : ViewModelWrapperBase<NotificationsSettingsViewModel>, IDisposable
    {
        private readonly NotificationScheduleViewModel m_scheduleViewModel = new NotificationScheduleViewModel();
        private List<NotificationSchedule> m_scheduleModels;
        private bool m_alwaysEnabled;
        private bool m_isInDirtyState;

        public NotificationsSettingsViewModel(INavigationProvider navigationProvider, IMessageBus requestsBus)
            : base(navigationProvider)
        {
            RequestsBus = requestsBus;
            ScheduleModels = new List<NotificationSchedule>();
        }

        public IMessageBus RequestsBus { get; private set; }

        /// <summary>
        /// The schedules shown (the loaded ones plus unsaved changes).
        /// </summary>
        public List<NotificationSchedule> ScheduleModels
        {
            get { return m_scheduleModels; }
            // Every set raises the change event, even when the new value equals the old one.
            set { m_scheduleModels = value; RaisePropertyChanged(nameof(ScheduleModels)); }
        }

        public bool AlwaysEnabled
        {
            get { return m_alwaysEnabled; }
            set { m_alwaysEnabled = value; RaisePropertyChanged(nameof(AlwaysEnabled)); }
        }

        public bool IsInDirtyState
        {
            get { return m_isInDirtyState; }
            set { m_isInDirtyState = value; RaisePropertyChanged(nameof(IsInDirtyState)); }
        }

        public Guid SearchedEntity { get; set; }

        public bool CallInProgress => m_scheduleViewModel.CallInProgress;

        public async Task LoadNotificationScheduleAsync(Guid entityId, NotificationSourceEventType sourceEventType)
        {
            // This is recorded before the await, so a failed load still leaves this entity as the
            // save target.
            SearchedEntity = entityId;
            await m_scheduleViewModel.LoadNotificationScheduleAsync(entityId, sourceEventType);
            DiscardChanges();
        }

        /// <summary>
        /// Saves the shown schedules for the camera; they become the loaded ones.
        /// </summary>
        public async Task SaveSchedule()
        {
            // ToList copies the list but not the schedules in it, so the setting shares its
            // NotificationSchedule objects with ScheduleModels.
            var setting = new NotificationSetting { AlwaysEnabled = AlwaysEnabled, EntityId = SearchedEntity, Schedules = ScheduleModels.ToList() };
            // The event type is always MotionOn here, whatever type was loaded. If this call
            // throws, DiscardChanges is skipped and the unsaved edits stay shown.
            await m_scheduleViewModel.CreateUpdateNotificationScheduleAsync(SearchedEntity, NotificationSourceEventType.MotionOn, setting);
            DiscardChanges();
        }

        /// <summary>
        /// Drops the unsaved changes: the loaded schedules are shown again.
        /// </summary>
        public void DiscardChanges()
        {
            AlwaysEnabled = m_scheduleViewModel.AlwaysEnabled;
            // Each schedule is rebuilt as a new object with its own Days list, so edits made
            // through ScheduleModels do not reach the loaded schedules. A loaded schedule whose
            // Days is null shows an empty day list.
            ScheduleModels = m_scheduleViewModel.Schedules.Select(s => new NotificationSchedule
            {
                Days = s.Days?.ToList() ?? new List<DayOfWeek>(),
                StartTime = s.StartTime,
                EndTime = s.EndTime,
                IsEnabled = s.IsEnabled
            }).ToList();
            IsInDirtyState = false;
        }

        /// <summary>
        /// Drops the changes and the camera: nothing is shown.
        /// </summary>
        public void DiscardAll()
        {
            ScheduleModels = new List<NotificationSchedule>();
            AlwaysEnabled = false;
            IsInDirtyState = false;
            SearchedEntity = Guid.Empty;
        }

        public void CancelCurrentRequest()
        {
            m_scheduleViewModel.Cancel();
        }

        public Task CancelAsyncCurrentRequest()
        {
            return m_scheduleViewModel.CancelAsync();
        }

        public void Dispose()
        {
            // Disposal only cancels a running request. The inner view model is not disposed.
            m_scheduleViewModel.Cancel();
        }
    }
}
