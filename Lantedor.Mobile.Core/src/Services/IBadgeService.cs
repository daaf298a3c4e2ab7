/*
 * Sets or clears the app badge; the badge number is unsigned.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface IBadgeService
    {
        void ClearBadge();
        void SetBadge(uint badgeNumber);
    }
}
