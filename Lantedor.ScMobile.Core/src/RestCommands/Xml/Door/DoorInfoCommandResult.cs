/*
 * Plain holder for three door permissions; the constructor takes them in the order explicit
 * unlock, override schedules, maintenance mode, which differs from the property order.
 */
namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    public class DoorInfoCommandResult
    {
        public bool CanChangeMaintenanceMode { get; set; }

        public bool CanExplicitlyUnlockDoor { get; set; }

        public bool CanOverrideUnlockSchedules { get; set; }

        public DoorInfoCommandResult()
        {
        }

        public DoorInfoCommandResult(bool canExplicitlyUnlockDoor, bool canOverrideUnlockSchedules, bool canChangeMaintenanceMode)
        {
            CanExplicitlyUnlockDoor = canExplicitlyUnlockDoor;
            CanOverrideUnlockSchedules = canOverrideUnlockSchedules;
            CanChangeMaintenanceMode = canChangeMaintenanceMode;
        }
    }
}
