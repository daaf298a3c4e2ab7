/*
 * Exposes a single member, a nullable integer for the small icon drawable.
 */
namespace Lantedor.Mobile.Core.Notifications
{
    public interface IPlatformOptions
    {
        int? SmallIconDrawable { get; }
    }
}
