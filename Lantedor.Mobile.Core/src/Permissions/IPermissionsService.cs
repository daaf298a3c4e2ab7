/*
 * Hands out an IPermission for each Permission value, and can prompt the user toward settings with
 * a rationale.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Permissions
{
    public interface IPermissionsService
    {
        IPermission GetPermission(Permission permission);

        Task AskToGoToPermissionSettingsAsync(Permission permission, string requestPermissionRationale);
    }
}
