/*
 * Toggles showing the app over the lock screen and reports whether the screen is locked.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface IScreenLockManagerService
    {
        void AppearWhenLocked();

        void DontAppearWhenLocked();

        bool IsScreenLocked();
    }
}
