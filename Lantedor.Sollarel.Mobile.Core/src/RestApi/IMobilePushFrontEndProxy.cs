/*
 * Calls the mobile push front end to manage device registrations. Creating one takes a platform
 * and a push channel. Updating and deleting also need a registration id, which create does not
 * take. Delete takes no cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestCommands;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    public interface IMobilePushFrontEndProxy
    {
        Task<MobilePushFrontEndResult> CreateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum platform, string pushChannel, CancellationToken cancellationToken);

        Task<MobilePushFrontEndResult> UpdateDeviceRegistrationAsync(string deviceRegistrationId, DeviceRegistrationPlatformEnum platform, string pushChannel, CancellationToken cancellationToken);

        Task<MobilePushFrontEndResult> DeleteDeviceRegistrationAsync(string deviceRegistrationId);
    }
}
