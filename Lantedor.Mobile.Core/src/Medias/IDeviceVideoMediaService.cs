/*
 * Obsolete video counterpart of the photo contract. Capture takes options and selection takes
 * none, and both return DeviceMediaResult.
 */
using Lantedor.Mobile.Core.Attributes;
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Medias
{
    [Obsolete("Use IVideoService instead", false)]
    public interface IDeviceVideoMediaService
    {
        bool CanTakeVideo { get; }
        Task<DeviceMediaResult> TakeVideoAsync(DeviceVideoMediaCaptureOptions options);
        Task<DeviceMediaResult> SelectVideoAsync();
    }
}
