// Stand-in for the Security Center SDK (Lantedor.Sdk.Entities.Door): a door whose actions (unlock,
// maintenance mode, unlock-schedule override) change its state and raise door events on the engine.
using System;
using System.Threading;
using System.Xml.Linq;
using Lantedor.Sdk.Events;

namespace Lantedor.Sdk.Entities
{
    public class Door : Entity
    {
        private readonly object m_lock = new object();
        private readonly bool m_lockedByDefault;
        private DateTime m_unlockedUntil;
        private Timer m_relockTimer;

        internal Door(Engine engine, XElement element)
            : base(engine, EntityType.Door, element)
        {
            m_lockedByDefault = Bool(element, "locked", true);
            IsOpen = Bool(element, "open", false);
            UnlockDuration = TimeSpan.FromSeconds(Number(element, "unlockSeconds", 5));
        }

        /// <summary>How long a manual unlock (Unlock) lasts.</summary>
        public TimeSpan UnlockDuration { get; private set; }

        public bool IsOpen { get; private set; }

        public bool UnlockedForMaintenance { get; private set; }

        /// <summary>The unlock-schedule override in force or to come, or null.</summary>
        public DoorScheduleOverride ScheduleOverride { get; private set; }

        public bool IsLocked
        {
            get
            {
                lock (m_lock)
                {
                    DateTime now = DateTime.UtcNow;
                    if (UnlockedForMaintenance || now < m_unlockedUntil)
                    {
                        return false;
                    }
                    var scheduleOverride = ScheduleOverride;
                    if (scheduleOverride != null && scheduleOverride.StartTime <= now && now < scheduleOverride.EndTime)
                    {
                        return !scheduleOverride.IsUnlocking;
                    }
                    return m_lockedByDefault;
                }
            }
        }

        /// <summary>Unlocks the door for UnlockDuration; raises DoorManuallyUnlocked, then DoorRelocked.</summary>
        public void Unlock(Guid user)
        {
            lock (m_lock)
            {
                m_unlockedUntil = DateTime.UtcNow + UnlockDuration;
                if (m_relockTimer != null)
                {
                    m_relockTimer.Dispose();
                }
                m_relockTimer = new Timer(state => Engine.Raise(new DoorEvent(EventType.DoorRelocked, Guid, Guid.Empty, Guid.Empty)),
                                          null, UnlockDuration, Timeout.InfiniteTimeSpan);
            }
            Engine.Raise(new DoorEvent(EventType.DoorManuallyUnlocked, Guid, Guid.Empty, user));
        }

        public void SetMaintenanceMode(bool active, Guid user)
        {
            lock (m_lock)
            {
                UnlockedForMaintenance = active;
            }
            Engine.Raise(new DoorEvent(active ? EventType.DoorMaintenanceModeOn : EventType.DoorMaintenanceModeOff, Guid, Guid.Empty, user));
        }

        /// <summary>Keeps the door unlocked (isUnlocking) or locked from startTime to endTime (UTC).</summary>
        public void OverrideUnlockSchedule(bool isUnlocking, DateTime startTime, DateTime endTime, Guid user)
        {
            if (endTime <= startTime)
            {
                throw new ArgumentException("endTime must follow startTime");
            }
            lock (m_lock)
            {
                ScheduleOverride = new DoorScheduleOverride(isUnlocking, startTime.ToUniversalTime(), endTime.ToUniversalTime());
            }
            Engine.Raise(new DoorEvent(EventType.DoorUnlockScheduleOverridden, Guid, Guid.Empty, user));
        }

        public void CancelUnlockScheduleOverride(Guid user)
        {
            lock (m_lock)
            {
                ScheduleOverride = null;
            }
            Engine.Raise(new DoorEvent(EventType.DoorUnlockScheduleOverrideCancelled, Guid, Guid.Empty, user));
        }
    }

    public class DoorScheduleOverride
    {
        internal DoorScheduleOverride(bool isUnlocking, DateTime startTime, DateTime endTime)
        {
            IsUnlocking = isUnlocking;
            StartTime = startTime;
            EndTime = endTime;
        }

        public bool IsUnlocking { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }
    }
}
