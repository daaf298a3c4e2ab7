/*
 * Static relay: PublishResult raises the PermissionResult event to any subscribers and does
 * nothing when none are attached.
 */
namespace Lantedor.Mobile.Core.Permissions;

public static class PermissionResultProvider
{
    public static event EventHandler<PermissionResult> PermissionResult;

    public static void PublishResult(object sender, PermissionResult result) => PermissionResult?.Invoke(sender, result);
}
