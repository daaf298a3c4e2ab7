/*
 * Holds a permission and whether it was granted. MobileCorePermission publishes it through the
 * permission granted event.
 */
namespace Lantedor.Mobile.Core.Permissions;

public class PermissionRequest
{
    public Permission Permission { get; }

    public bool IsGranted { get; }

    public PermissionRequest(Permission permission, bool isGranted)
    {
        Permission = permission;
        IsGranted = isGranted;
    }
}
