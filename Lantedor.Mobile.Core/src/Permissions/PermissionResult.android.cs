/*
 * Android permission callback data: a request code and the grant results for each permission.
 */
namespace Lantedor.Mobile.Core.Permissions;

public record PermissionResult(int RequestCode, Android.Content.PM.Permission[] GrantResults);
