/*
 * Fluent permission handle. WithRationale returns an IPermission and by default shows the
 * rationale after a denied OS prompt. After that, the status can be checked or requested, or the
 * permission obtained or an exception thrown.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Permissions
{
    public interface IPermission
    {
        IPermission WithRationale(string rationale, RationaleTiming rationaleTiming = RationaleTiming.AfterOSPromptIfPermissionDenied);

        Task<PermissionStatus> CheckStatusAsync();

        Task<PermissionStatus> RequestAsync();

        Task ObtainPermissionOrThrowAsync();
    }
}
