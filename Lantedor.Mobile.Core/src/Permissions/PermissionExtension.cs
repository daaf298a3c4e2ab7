/*
 * Translates between the app's permission types and the MAUI permission API. One method maps a
 * MAUI PermissionStatus result to the app's PermissionStatus member of the same name. The other
 * picks the MAUI permission object to request for an app Permission value. Both throw
 * ArgumentException for a value with no arm, so a new enum member needs its own arm here.
 */
namespace Lantedor.Mobile.Core.Permissions;

internal static class PermissionExtension
{
    /// <summary>
    /// Each MAUI status maps by name. A value outside the six listed, such as an integer cast to
    /// the enum, reaches the discard arm and throws.
    /// </summary>
    internal static PermissionStatus ToFrameworkPermissionStatus(this Microsoft.Maui.ApplicationModel.PermissionStatus permissionStatus)
    {
        return permissionStatus switch
        {
            Microsoft.Maui.ApplicationModel.PermissionStatus.Denied => PermissionStatus.Denied,
            Microsoft.Maui.ApplicationModel.PermissionStatus.Disabled => PermissionStatus.Disabled,
            Microsoft.Maui.ApplicationModel.PermissionStatus.Granted => PermissionStatus.Granted,
            Microsoft.Maui.ApplicationModel.PermissionStatus.Restricted => PermissionStatus.Restricted,
            Microsoft.Maui.ApplicationModel.PermissionStatus.Unknown => PermissionStatus.Unknown,
            Microsoft.Maui.ApplicationModel.PermissionStatus.Limited => PermissionStatus.Limited,
            _ => throw new ArgumentException($"Maui Permission Status: {permissionStatus} not found"),
        };
    }

    /// <summary>
    /// Returns a new instance on every call. Camera, photos, location, microphone and phone use
    /// MAUI's built-in classes. Storage read, storage write and post-notification use the app's
    /// CustomPermissions types. Any other value throws.
    /// </summary>
    internal static Microsoft.Maui.ApplicationModel.Permissions.BasePermission ToMauiPermissionClass(this Permission permission)
    {
        return permission switch
        {
            Permission.Camera => new Microsoft.Maui.ApplicationModel.Permissions.Camera(),
            Permission.StorageRead => new CustomPermissions.StorageRead(),
            Permission.StorageWrite => new CustomPermissions.StorageWrite(),
            Permission.Photos => new Microsoft.Maui.ApplicationModel.Permissions.Photos(),
            Permission.PhotosAddOnly => new Microsoft.Maui.ApplicationModel.Permissions.PhotosAddOnly(),
            Permission.LocationAlways => new  Microsoft.Maui.ApplicationModel.Permissions.LocationAlways(),
            Permission.LocationWhenInUse => new Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse(),
            Permission.Microphone => new Microsoft.Maui.ApplicationModel.Permissions.Microphone(),
            Permission.Phone => new Microsoft.Maui.ApplicationModel.Permissions.Phone(),
            Permission.PostNotification => new Mobile.CustomPermissions.PostNotification(),
            _ => throw new ArgumentException($"Unable to convert permission: {permission} to Xamarin Permissions Class")
        };
    }
}
