/*
 * Six permission states, including Granted, Limited and Unknown.
 */
namespace Lantedor.Mobile.Core.Permissions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
        Limited
    }
}
