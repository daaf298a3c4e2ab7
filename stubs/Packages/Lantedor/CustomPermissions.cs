// Stand-in for the maker's Lantedor.Mobile.CustomPermissions library (MAUI permission classes for
// storage and notifications), not in the first commit. There is no OS permission prompt here: a
// permission is denied until requested, and a request is granted (the user accepts).
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace Lantedor.Mobile.CustomPermissions
{
    public abstract class CustomPermissionBase : Permissions.BasePermission
    {
        private static readonly ConcurrentDictionary<System.Type, PermissionStatus> s_statuses = new ConcurrentDictionary<System.Type, PermissionStatus>();

        public override Task<PermissionStatus> CheckStatusAsync() =>
            Task.FromResult(s_statuses.TryGetValue(GetType(), out var status) ? status : PermissionStatus.Denied);

        public override Task<PermissionStatus> RequestAsync() =>
            Task.FromResult(s_statuses[GetType()] = PermissionStatus.Granted);

        public override void EnsureDeclared()
        {
        }

        public override bool ShouldShowRationale() => false;
    }

    public sealed class StorageRead : CustomPermissionBase
    {
    }

    public sealed class StorageWrite : CustomPermissionBase
    {
    }

    public sealed class PostNotification : CustomPermissionBase
    {
    }
}
