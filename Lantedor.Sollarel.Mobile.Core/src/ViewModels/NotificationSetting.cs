/*
 * Plain data holder pairing an entity GUID with an always-enabled flag and a list of schedules,
 * with no logic of its own.
 */
using System;
using System.Collections.Generic;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    public class NotificationSetting
    {
        public bool AlwaysEnabled { get; set; }
        public Guid EntityId { get; set; }
        public List<NotificationSchedule> Schedules { get; set; }
    }
}
